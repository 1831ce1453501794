/*
 * Turns a SuitableJobOperations value into an array of MenuItem objects, one per lazily created
 * operation, for a binding to display. Each item's enabled state is computed once, at conversion
 * time, from CanExecute with the value's context. Its Click runs Execute with that same context
 * through ViewModelHelper.Execute and the view. Icons come from the operation metadata and are
 * sized 16×16 when an image loads. ConvertBack is unsupported, and the private constructor leaves
 * Singleton as the only instance.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Nordeno.BuildProcessor.Monitor.Extensibility;
using Print3dViewModel;
using Image = System.Windows.Controls.Image;

namespace Print3dMonitor
{
    /// <summary>
    ///   Allows converting a <see cref="SuitableJobOperations"/> into a list of 
    ///   <see cref="MenuItem"/> objects.
    /// </summary>
    public sealed class MenuItemFromJobOperationConverter : IValueConverter
    {
        private MenuItemFromJobOperationConverter() { }

        /// <inheritdoc />
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Unboxing cast, so a null or differently typed value throws.
            var suitableOperations = (SuitableJobOperations) value;

            // With no operations, Binding.DoNothing leaves the target property unchanged.
            return suitableOperations.Operations == null
                ? Binding.DoNothing
                : suitableOperations.Operations.Select(o =>
                {
                    var item = new MenuItem
                    {
                        Header = o.Value.DisplayName,
                        IsEnabled = o.Value.CanExecute(suitableOperations.Context)
                    };

                    // The handler captures this converted copy of the struct, so clicking uses the
                    // view and context that existed at conversion time.
                    item.Click += (a, b) => ViewModelHelper.Execute(
                        suitableOperations.View,
                        () => o.Value.Execute(suitableOperations.Context));

                    ImageSource icon = Utilities.TryLoadDriverImage(o.Metadata.Icon);

                    if (icon != null)
                    {
                        item.Icon = new Image
                        {
                            Source = icon,
                            Width = 16,
                            Height = 16,
                            Stretch = Stretch.Uniform
                        };
                    }

                    return item;
                }).ToArray();
        }

        /// <inheritdoc />
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///   The singleton instance of the converter class.
        /// </summary>
        public static IValueConverter Singleton { get; } = new MenuItemFromJobOperationConverter();
    }
}
