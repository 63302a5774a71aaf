/*
 * Holds one annotation: a numeric value and the XAML shape that draws it, both fixed at
 * construction, plus a settable value type and a left offset starting at zero.
 */
using Microsoft.UI.Xaml.Shapes;
using System;

namespace GarreNex.Utils
{
    public record class BasicAnnotation : IAnnotation
    {
        public double Value { get; }

        public ValueType ValueType { get; set; }

        public Shape Shape { get; private set; }

        public double LeftOffset { get; set; } = 0;

        public BasicAnnotation(double value, Shape shape)
        {
            Value = value;
            Shape = shape;
        }
    }
}
