/*
 * Holds a bindable email address and a private integer id; changes to Address raise
 * property-change notifications, and equality compares only the ids.
 */
using Prism.Mvvm;
using System;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    public class Email : BindableBase, IEquatable<Email>
    {
        private string m_address;

        public Email(int id = 0) : this(string.Empty, id) { }

        public Email(string address, int id = 0)
        {
            Address = address;

            Id = id;
        }

        private int Id { get; set; }

        public string Address
        {
            get => m_address;
            set => SetProperty(ref m_address, value);
        }


        public bool Equals(Email other)
        {
            if (other is null)
            {
                return false;
            }

            // The addresses are ignored, so two instances that both keep the default id 0 always
            // compare equal.
            return Id == other?.Id;
        }
    }
}
