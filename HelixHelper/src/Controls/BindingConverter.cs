/*
 * Converts a binding's expression back to a markup value: conversion is only offered towards
 * MarkupExtension, and a BindingExpression turns into the Binding it was built from (its
 * ParentBinding). Requests for any other destination type go to the base ExpressionConverter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.ComponentModel;
using System.Globalization;

namespace HelixHelper.Controls
{
    internal class BindingConverter : ExpressionConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(MarkupExtension);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
            Type destinationType)
        {
            if (destinationType != typeof(MarkupExtension))
                return base.ConvertTo(context, culture, value, destinationType);
            // Only a BindingExpression can be converted here; any other value, including null,
            // raises an exception.
            if (value is not BindingExpression bindingExpression)
                throw new ArgumentNullException(nameof(bindingExpression));
            return bindingExpression.ParentBinding;
        }
    }
}
