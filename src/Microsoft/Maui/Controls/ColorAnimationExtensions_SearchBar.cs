/*
 * Adds TextColorTo extensions to SearchBar and TimePicker that animate TextColor toward a target
 * color and return a task telling whether the animation ran. Each builds one parent Animation
 * holding four child animations, one per channel, each spanning the whole 0–1 range. It commits
 * that animation on the element under the name "TextColorTo". The task completes with true from
 * the finish callback, or with false when Commit throws ArgumentException. The two classes follow
 * the same steps and differ only in element type.
 */
using CommunityToolkit.Maui.Core.Extensions;

namespace Microsoft.Maui.Controls
{
    static class ColorAnimationExtensions_SearchBar
    {
        public static Task<bool> TextColorTo(this SearchBar element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            ArgumentNullException.ThrowIfNull(element);
			ArgumentNullException.ThrowIfNull(color);

			if (element is not ITextStyle visualElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            // A null TextColor becomes transparent so the channel animations below have start
            // values to read; e.g. from transparent to opaque red, red and alpha both run 0 to 1.
            element.TextColor ??= Colors.Transparent;

            // Completed exactly once, either from the finish callback or from the catch block.
            var animationCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                var animation = new Animation();
                // Each child reads its channel's start value when it is created, so all four start
                // from the color as it was when TextColorTo was called.
                animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
                animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

                // Rate is the milliseconds between frames and length the total milliseconds, so
                // the defaults give about 250 / 16, roughly 15 frames. The callback's arguments
                // are discarded, so the task reports true whether the animation finished or was
                // cancelled.
                animation.Commit(element, nameof(TextColorTo), rate, length, easing,
                (double _, bool _) => animationCompletionSource.SetResult(true));
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (ArgumentException)
            {
                // An ArgumentException (misleadingly) is thrown if the element was "Disabled".
                // See https://github.com/dotnet/maui/issues/11382
                // Return false (animation/task did not succeed in running)
                animationCompletionSource.SetResult(false);
            }
#pragma warning restore CA1031 // Do not catch general exception types

            // On the failure path the task is already complete; otherwise it completes only when
            // the animation ends.
            return animationCompletionSource.Task;
        }

        /// <summary>
        /// Each setter rebuilds the whole color from the current TextColor with one channel
        /// replaced, so the four children, each stepping on every frame, keep the other channels'
        /// latest values.
        /// </summary>
        internal static Animation TextColorRedAnimation(SearchBar element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), (double)element.TextColor.Red, (double)targetRed);

        internal static Animation TextColorGreenAnimation(SearchBar element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), (double)element.TextColor.Green, (double)targetGreen);

        internal static Animation TextColorBlueAnimation(SearchBar element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), (double)element.TextColor.Blue, (double)targetBlue);

        internal static Animation TextColorAlphaAnimation(SearchBar element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), (double)element.TextColor.Alpha, (double)targetAlpha);
    }

    /// <summary>
    /// Same steps as the SearchBar version, so a change to one should be mirrored in the other.
    /// </summary>
    static class ColorAnimationExtensions_TimePicker
    {
        public static Task<bool> TextColorTo(this TimePicker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            ArgumentNullException.ThrowIfNull(element);
            ArgumentNullException.ThrowIfNull(color);

            if (element is not ITextStyle visualElement)
            {
                throw new ArgumentException("Element must implement ITextStyle", nameof(element));
            }

            element.TextColor ??= Colors.Transparent;

            var animationCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                var animation = new Animation();
                animation.Add(0, 1, TextColorRedAnimation(element, color.Red));
                animation.Add(0, 1, TextColorGreenAnimation(element, color.Green));
                animation.Add(0, 1, TextColorBlueAnimation(element, color.Blue));
                animation.Add(0, 1, TextColorAlphaAnimation(element, color.Alpha));

                animation.Commit(element, nameof(TextColorTo), rate, length, easing,
                (double _, bool _) => animationCompletionSource.SetResult(true));
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (ArgumentException)
            {
                // An ArgumentException (misleadingly) is thrown if the element was "Disabled".
                // See https://github.com/dotnet/maui/issues/11382
                // Return false (animation/task did not succeed in running)
                animationCompletionSource.SetResult(false);
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return animationCompletionSource.Task;
        }

        internal static Animation TextColorRedAnimation(TimePicker element, float targetRed) =>
            new(v => element.TextColor = element.TextColor.WithRed(v), (double)element.TextColor.Red, (double)targetRed);

        internal static Animation TextColorGreenAnimation(TimePicker element, float targetGreen) =>
            new(v => element.TextColor = element.TextColor.WithGreen(v), (double)element.TextColor.Green, (double)targetGreen);

        internal static Animation TextColorBlueAnimation(TimePicker element, float targetBlue) =>
            new(v => element.TextColor = element.TextColor.WithBlue(v), (double)element.TextColor.Blue, (double)targetBlue);

        internal static Animation TextColorAlphaAnimation(TimePicker element, float targetAlpha) =>
            new(v => element.TextColor = element.TextColor.WithAlpha((float)v), (double)element.TextColor.Alpha, (double)targetAlpha);
    }
}
