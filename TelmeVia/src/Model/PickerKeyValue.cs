/*
 * Pairs a key string with a display value string; the key property is named in lowercase.
 */
namespace TelmeVia.Model
{
    public class PickerKeyValue
    {
        public string key { get; set; }
        public string Value { get; set; }
    }
}
