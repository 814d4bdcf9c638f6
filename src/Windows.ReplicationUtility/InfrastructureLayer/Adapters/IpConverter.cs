/*
 * Type converter for IPv4 addresses in dotted-quad form. Strings are validated and passed through
 * unchanged, and converting to string returns the value as it is.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Windows.ReplicationUtility.Properties;

namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    public sealed class IpConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var regex = new Regex("^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (!regex.IsMatch(Convert.ToString(value))) throw new FormatException(Resources.IpValidationError);
            return value;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
        	if (destinationType == null) throw new ArgumentNullException("destinationType");
            if (destinationType == typeof(string)) return value;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
