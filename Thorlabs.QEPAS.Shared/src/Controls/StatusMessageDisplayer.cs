/*
 * Shows a changing StatusMessage by switching between two template text blocks. Each change binds
 * the idle block to the new message. That block then slides up into place and fades in, while the
 * block that was showing slides up and out and fades away. A shared flag records which block is
 * current, and the change handler and the animation code both read it.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace Thorlabs.QEPAS.Shared.Controls
{
    [TemplatePart(Name = "PART_TextBlock1", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_TextBlock2", Type = typeof(TextBlock))]
    public class StatusMessageDisplayer : Control
    {
        private TextBlock _textBlock1;
        private TextBlock _textBlock2;
        /// <summary>
        /// True means PART_TextBlock1 holds the message now on screen. It starts true, so the first
        /// change after loading moves the display to PART_TextBlock2.
        /// </summary>
        private bool _usingTextBlock1 = true;

        public static readonly DependencyProperty MessageProperty =
           DependencyProperty.Register("Message", typeof(StatusMessage), typeof(StatusMessageDisplayer),
               new PropertyMetadata(OnMessagePropertyChagned));

        static StatusMessageDisplayer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StatusMessageDisplayer), new FrameworkPropertyMetadata(typeof(StatusMessageDisplayer)));
        }

        public override void OnApplyTemplate()
        {
            // Only the first block gets the initial binding, which matches _usingTextBlock1
            // starting true.
            _textBlock1 = this.GetTemplateChild("PART_TextBlock1") as TextBlock;
            if (_textBlock1 != null)
            {
                _textBlock1.SetBinding(TextBlock.TextProperty, new Binding("Message") { Source = Message });
            }

            _textBlock2 = this.GetTemplateChild("PART_TextBlock2") as TextBlock;
        }

        public StatusMessage Message
        {
            get { return (StatusMessage)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static void OnMessagePropertyChagned(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var displayer = d as StatusMessageDisplayer;

            // Changes that arrive before the control is loaded neither flip the active block nor
            // animate. They leave the current block's binding unchanged.
            if (!displayer.IsLoaded)
            {
                return;
            }

            // The flag must flip before the binding and the animation, because both choose the new
            // block from it.
            displayer._usingTextBlock1 = !displayer._usingTextBlock1;

            TextBlock block = displayer._usingTextBlock1 ? displayer._textBlock1 : displayer._textBlock2;
            block.SetBinding(TextBlock.TextProperty, new Binding("Message") { Source = displayer.Message });

            displayer.DisplayNewMessageWithAnimation();
        }

        private void DisplayNewMessageWithAnimation()
        {
            TextBlock newBlock = _usingTextBlock1 ? _textBlock1 : _textBlock2;
            // This is the block that was current before the flip.
            TextBlock prevBlock = !_usingTextBlock1 ? _textBlock1 : _textBlock2;

            StartAnimationIn(newBlock, .5f);
            StartAnimationOut(prevBlock, .5f);
        }

        private void StartAnimationIn(FrameworkElement element, float seconds)
        {
            // The start margin is measured from the block's current height. For a height of 20,
            // the block starts with a top margin of 20 and a bottom margin of -20, which places it
            // 20 units lower, and then slides up to its normal position.
            var height = element.ActualHeight;
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(seconds)),
                To = new Thickness(0),
                From = new Thickness(0, height, 0, -height)
            };

            DoubleAnimation doubleAnimation = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.FromSeconds(seconds)),
                From = 0,
                To = 1
            };

            element.BeginAnimation(MarginProperty, thicknessAnimation);
            element.BeginAnimation(OpacityProperty, doubleAnimation);
            // The block is made visible so that it can appear even if it was hidden before.
            element.Visibility = Visibility.Visible;
        }

        private void StartAnimationOut(FrameworkElement element, float seconds)
        {
            // For a height of 20, the block moves to a top margin of -20 and a bottom margin of
            // 20, which is 20 units above its place. BeginAnimation holds the final value by
            // default, so the block stays there at opacity 0.
            var height = element.ActualHeight;
            ThicknessAnimation thicknessAnimation = new ThicknessAnimation()
            {
                Duration = new Duration(TimeSpan.FromSeconds(seconds)),
                To = new Thickness(0, -height, 0, height),
                From = new Thickness(0)
            };

            DoubleAnimation doubleAnimation = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.FromSeconds(seconds)),
                From = 1,
                To = 0
            };

            element.BeginAnimation(MarginProperty, thicknessAnimation);
            element.BeginAnimation(OpacityProperty, doubleAnimation);
        }

    }
}
