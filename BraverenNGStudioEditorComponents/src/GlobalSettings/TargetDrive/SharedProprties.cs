/*
 * Defines two attached boolean properties, IsMouseOver and IsPressed, that default to false. Their
 * static Get/Set pairs let XAML set and bind them on other elements.
 */
using System;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    public class SharedProprties
    {
        /// <summary>
        /// The IsMouseOver accessors accept only UIElement and reject null with
        /// ArgumentNullException.
        /// </summary>
        public static bool GetIsMouseOver(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return (bool)element.GetValue(IsMouseOverProperty);
        }

        public static void SetIsMouseOver(UIElement element, bool value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(IsMouseOverProperty, value);
        }

        /// <summary>
        /// The IsPressed accessors accept any DependencyObject and do no null check, so a null
        /// argument fails inside GetValue or SetValue.
        /// </summary>
        public static bool GetIsPressed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPressedProperty);
        }

        public static void SetIsPressed(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPressedProperty, value);
        }

        public static DependencyProperty IsMouseOverProperty = DependencyProperty.RegisterAttached("IsMouseOver", typeof(bool), typeof(SharedProprties), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.RegisterAttached("IsPressed", typeof(bool), typeof(SharedProprties), new PropertyMetadata(false));
    }
}
