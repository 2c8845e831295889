/*
 * Holds two customer counts: the user's own and their subordinates'.
 */
namespace TelmeVia.Model
{
    public class CusBaseStatistics
    {
        public int MyCustomerCount { get; set; }
        public int SubordinateCustomerCount { get; set; }
    }
}
