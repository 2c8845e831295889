/*
 * Represents one customer resource entry used with data binding. Only Status and TagsName raise
 * PropertyChanged, so views bound to them refresh when they are set. All other properties change
 * without notifying.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelmeVia.Model
{
    public class CustomerResourceData : INotifyPropertyChanged
    {
        public long? Id { get; set; }
        public string CompanyName { get; set; }
        public string ContractName { get; set; }
        public string ContractPhoneA { get; set; }
        public string PseudoContractPhoneA { get; set; }

        public string ContractPhoneB { get; set; }
        public string PseudoContractPhoneB { get; set; }
        public bool HasEditPhoneRight { get; set; }
        public string StatusName { get; set; }
        private string status;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the new value equals the old one.
        /// </summary>
        public string Status { get => status; set {status = value; OnPropertyChanged(); } }
        public string CustomerAddress { get; set; }
        public string IndustyCatgName { get; set; }
        public string CustomerCatgName { get; set; }
        public long? IndustyCategory { get; set; }
        public long? CustomerCategory { get; set; }
        public DateTime? SubTime { get; set; }
        public string ProCityName { get; set; }
        public DateTime? LastDialedTime { get; set; }
        public string Remark { get; set; }
        public long? CityId { get; set; }
        public long? ProvinceId { get; set; }
        /// <summary>
        /// Setting Tags alone notifies nothing; only assigning TagsName refreshes bindings to the
        /// tag text.
        /// </summary>
        public int? Tags { get; set; }
        private string tagsName;
        public string TagsName { get => tagsName; set { tagsName = value; OnPropertyChanged(); } }
        public string OwnUserName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the Status
        /// setter raises "Status" without passing it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
