/*
 * Reads the device's status file over the Modbus connection and turns it into a DeviceInfo made of
 * two lists of parameters. The raw bytes are read twice: first to find the text encoding from an
 * XML declaration on the first line, then with that encoding as semicolon-delimited rows after a
 * header. A row whose name parses as hex becomes an additional parameter with a byte value, named
 * through an optional caller-supplied localization map. Any other row becomes a main parameter,
 * with names in the static table swapped for resource strings and their values passed through the
 * table's converter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using Microsoft.VisualBasic.FileIO;
using System.Globalization;
using System.Xml;
using Jalmenex.MxProtocolCommon.DataConverters;

namespace Jalmenex.MxProtocolCommon.Services
{
    public class DeviceInfoService : MxService, IMxDeviceInfoService
    {
        // Словарь:
        // Item1: Название
        // Item2: Преобразователь: с типом String к другому типу
        private static readonly Dictionary<string, Tuple<string, Func<string, string>>> DeviceInfoesToUserFriendly
            = new Dictionary<string, Tuple<string, Func<string, string>>>
            {
                {
                    "Device name", new Tuple<string, Func<string, string>>(Properties.Resources.DeviceNameInfo,
                                                                            str => str)
                },
                {
                    "Software version", new Tuple<string, Func<string, string>>(Properties.Resources.SoftwareVersionInfo,
                                                                                 str => str)
                },
                {
                    "Serial number", new Tuple<string, Func<string, string>>(Properties.Resources.SerialNumberInfo,
                                                                              str => str)
                },
                {
                    "Time", new Tuple<string, Func<string, string>>(Properties.Resources.ConfigurationProtocolTimeInfo,
                                                                    str => new DateTimeConverter(4).Convert(
                                                                            str.StringToByteArray().Reverse().ToArray())
                                                                                                     .ToString())
                }
            };

        public DeviceInfoService(IModbusConnection connection) : base(connection) { }

        /// <summary>
        /// Parsing runs in a synchronous continuation of the file read. The localization map is
        /// keyed by the raw hex names from the first column, and null means every additional
        /// parameter keeps its hex name.
        /// </summary>
        public Task<IDeviceInfo> ReadInformation(IModbusMaster master, string password = null, IDictionary<string, string> additionalParamsLocalization = null)
        {
            // A read fault shows up as an AggregateException when Result is accessed.
            return _connection.ReadFile(master, ProtocolConstants.StatusFileAddress, password).ContinueWith(t =>
            {
                var file = t.Result;
                // The encoding has to be found first because TextFieldParser decodes the whole
                // file with it.
                Encoding encoding = GetFileEncoding(file);
                return ParseStatusFile(file, encoding, additionalParamsLocalization);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// The first line is read as an XML declaration (or element), and its encoding attribute is
        /// taken as the encoding name. If this fails, code page 1251 is used.
        /// </summary>
        private Encoding GetFileEncoding(byte[] file)
        {
            // ASCII is enough to pull out the declaration line. If the file is empty, ReadLine
            // returns null and the StringReader inside the try throws, so the result is code page
            // 1251.
            using (StreamReader fieldsReader = new StreamReader(new MemoryStream(file), Encoding.ASCII))
            {
                string firstLine = fieldsReader.ReadLine();
                try
                {
                    using (var xml = XmlReader.Create(new StringReader(firstLine)))
                    {
                        xml.Read();
                        // A declaration without an encoding attribute gives null here, and
                        // GetEncoding then throws, so it also falls back to 1251.
                        return Encoding.GetEncoding(xml.GetAttribute("encoding"));
                    }
                }
                catch (Exception)
                {
                    return Encoding.GetEncoding(1251);
                }
            }
        }

        private IDeviceInfo ParseStatusFile(byte[] file, Encoding encoding, IDictionary<string, string> additionalParamsLocalization)
        {
            var mainParameters = new List<IDeviceParameterInfo<string>>();
            var additionalParameters = new List<IDeviceParameterInfo<IEnumerable<byte>>>();

            // Semicolon-delimited rows follow the header line.
            using (TextFieldParser fieldsParser = new TextFieldParser(new MemoryStream(file), encoding))
            {
                fieldsParser.TextFieldType = FieldType.Delimited;
                fieldsParser.SetDelimiters(";");

                // The header is dropped unparsed, so its column names are never checked.
                fieldsParser.ReadLine(); // Пропускаем заголовок
                while (!fieldsParser.EndOfData)
                {
                    try
                    {
                        // A row with fewer than three fields throws IndexOutOfRangeException in
                        // either Create method and is skipped by the catch below, as is a row that
                        // fails to parse or convert. For example, "00FF" parses as hex and becomes
                        // an additional parameter, while "Device name" does not.
                        string[] fields = fieldsParser.ReadFields();
                        // A name that parses as hex goes to the additional parameters with a byte
                        // value. Any other name goes to the main parameters as text.
                        if (int.TryParse(fields[0], NumberStyles.AllowHexSpecifier, CultureInfo.CurrentCulture, out _))
                            additionalParameters.Add(CreateAdditionalParameter(fields, additionalParamsLocalization));
                        else
                            mainParameters.Add(CreateMainParameter(fields));

                    }
                    catch (Exception)
                    {
                        // сохранение корректности считанных данных
                    }
                }
            }

            return new DeviceInfo(mainParameters, additionalParameters);
        }

        private DeviceParameterInfo<IEnumerable<byte>> CreateAdditionalParameter(string[] fields, IDictionary<string, string> additionalParamsLocalization)
        {
            // The localization lookup falls back to the raw hex name.
            var paramName = additionalParamsLocalization != null && additionalParamsLocalization.ContainsKey(fields[0]) ?
                additionalParamsLocalization[fields[0]] : fields[0];
            // The second column's bytes are reversed, and the third column is passed through
            // unchanged. Reverse is deferred, so the reversal happens only when the value is
            // enumerated.
            return new DeviceParameterInfo<IEnumerable<byte>>(paramName,
                                                              fields[1].StringToByteArray().Reverse(),
                                                              fields[2]);
        }

        private DeviceParameterInfo<string> CreateMainParameter(string[] fields)
        {
            string paramName;
            string paramValue;
            // Only the four exact, case-sensitive names in the table are mapped. For "Time", the
            // hex text is turned into bytes, reversed, and decoded by a 4-byte DateTimeConverter,
            // and a conversion error drops the row through the caller's catch.
            if (DeviceInfoesToUserFriendly.ContainsKey(fields[0]))
            {
                paramName = DeviceInfoesToUserFriendly[fields[0]].Item1;
                paramValue = DeviceInfoesToUserFriendly[fields[0]].Item2.Invoke(fields[1]);
            }
            else
            {
                paramName = fields[0];
                paramValue = fields[1];
            }
            return new DeviceParameterInfo<string>(paramName, paramValue, fields[2]);
        }
    }
}
