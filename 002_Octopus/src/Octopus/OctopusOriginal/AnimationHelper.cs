using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// This class provide animation for dependency objects.
    /// </summary>
    public static class AnimationHelper
    {
        /// <summary>
        /// Starts the animation.
        /// </summary>
        /// <param name="animatableElement">The animatable element.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <param name="toValue">To value.</param>
        /// <param name="animationDurationSeconds">The animation duration seconds.</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds)
        {
            StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
        }

        /// <summary>
        /// Starts the animation.
        /// </summary>
        /// <param name="animatableElement">The animatable element.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <param name="toValue">To value.</param>
        /// <param name="animationDurationSeconds">The animation duration seconds.</param>
        /// <param name="completedEvent">The completed event handler.</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds, EventHandler completedEvent)
        {
            // The current value becomes the start point, so a new animation begun mid-flight
            // continues from where the previous one left off. The cast assumes a double-typed
            // property.
            var fromValue = (double)animatableElement.GetValue(dependencyProperty);

            var animation = new DoubleAnimation
            {
                From = fromValue,
                To = toValue,
                Duration = TimeSpan.FromSeconds(animationDurationSeconds)
            };

            // The handler reads the property while the animation still holds it at its final
            // value, so the local value set here equals the target.
            animation.Completed += (sender, e) =>
            {
                //clear animation and set value, missing this step, the animation get back to original state and appear laggy
                animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
                // Clearing the animation lets the local value just written show through; without
                // the SetValue first, the property would fall back to its pre-animation value.
                CancelAnimation(animatableElement, dependencyProperty);
                if (completedEvent != null)
                    completedEvent(sender, e);
            };

            // Freezing makes the timeline read-only once the Completed handler is attached, so
            // nothing can alter it while it runs.
            animation.Freeze();
            animatableElement.BeginAnimation(dependencyProperty, animation);
        }

        /// <summary>
        /// Cancels the animation. 
        /// </summary>
        /// <param name="animatableElement">The animatable element.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
        {
            // Passing null removes any running animation, and the property shows its base value
            // again.
            animatableElement.BeginAnimation(dependencyProperty, null);
        }
    }
}
