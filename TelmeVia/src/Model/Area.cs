/*
 * Holds one region entry, made of an identifier and a display name.
 */
namespace TelmeVia.Model
{
    public class Area
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
