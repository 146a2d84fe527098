/*
 * Lets a container report whether any binding below it currently has a validation error. Setting
 * Enable on a FrameworkElement hooks the Validation.Error event, which bubbles up from descendant
 * bindings that raise it, and HasErrors mirrors a count of active errors for that element. Loaded
 * and Unloaded keep the hook in step with the element's time in the visual tree. Clearing Enable
 * removes the hook, the count and the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace FENLARIA.PL.ControlsBehavior
{
    public static class ValidationMonitorBehavior 
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(ValidationMonitorBehavior), new PropertyMetadata(false, OnEnabledChanged));

        public static readonly DependencyProperty HasErrorsProperty =
            DependencyProperty.RegisterAttached("HasErrors", typeof(bool), typeof(ValidationMonitorBehavior), new PropertyMetadata(false));

        /// <summary>
        /// Keyed by the element that has Enable set, because Validation.Error handlers receive that
        /// element as sender; an entry lasts until Enable is cleared or the element unloads.
        /// </summary>
        private static readonly Dictionary<DependencyObject, int> _errorCount = new Dictionary<DependencyObject, int>();

        public static void SetEnable(DependencyObject element, bool value) => element.SetValue(EnableProperty, value);
        public static bool GetEnable(DependencyObject element) => (bool)element.GetValue(EnableProperty);
        public static void SetHasErrors(DependencyObject element, bool value) => element.SetValue(HasErrorsProperty, value);
        public static bool GetHasErrors(DependencyObject element) => (bool)element.GetValue(HasErrorsProperty);
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element)) return;
            if ((bool)e.NewValue)
            {
                if (!_errorCount.ContainsKey(d)) _errorCount[d] = 0;
                Validation.AddErrorHandler(element, OnValidationError);
                element.Unloaded += OnElementUnloaded;
                element.Loaded += OnElementLoaded;
            }
            else
            {
                Validation.RemoveErrorHandler(element, OnValidationError);
                element.Unloaded -= OnElementUnloaded;
                element.Loaded -= OnElementLoaded;
                _errorCount.Remove(d);
                SetHasErrors(d, false);
                
            }

        }
        /// <summary>
        /// Unloading drops the hook and the count and resets HasErrors, but keeps the Loaded
        /// handler, so a reloaded element is hooked again with its count starting from zero.
        /// </summary>
        private static void OnElementUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                Validation.RemoveErrorHandler(element, OnValidationError);
                element.Unloaded -= OnElementUnloaded;
                _errorCount.Remove(element);
                SetHasErrors(element, false);
            }
        }
        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element && GetEnable(element))
            {
                if (!_errorCount.ContainsKey(element)) _errorCount[element] = 0;
                // Removing before adding avoids a second handler when Loaded follows
                // OnEnabledChanged, which has already attached one.
                Validation.RemoveErrorHandler(element, OnValidationError);
                Validation.AddErrorHandler(element, OnValidationError);
                element.Unloaded -= OnElementUnloaded;
                element.Unloaded += OnElementUnloaded;
            }
        }
        private static void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (!(sender is DependencyObject obj)) return;
            if (!_errorCount.ContainsKey(obj)) _errorCount[obj] = 0;
            // Example: two fields fail (count 2, HasErrors true), one is corrected (count 1, still
            // true), then the other (count 0, false); the clamp keeps a Removed that had no
            // earlier Added at zero.
            if (e.Action == ValidationErrorEventAction.Added)
                _errorCount[obj]++;
            else if (e.Action == ValidationErrorEventAction.Removed)
                _errorCount[obj] = Math.Max(0, _errorCount[obj] - 1);
            SetHasErrors(obj, _errorCount[obj] > 0);
        }
    }
}
