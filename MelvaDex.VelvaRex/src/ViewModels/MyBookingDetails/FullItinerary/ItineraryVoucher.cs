/*
 * Holds one selectable voucher entry: the product id, display name, voucher kind and the itinerary
 * product it belongs to, plus a check flag. Name and IsChecked go through SetProperty, so bound
 * views are notified when they change. Name can be set only from inside the class, which here
 * happens once, in the constructor.
 */
#region
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Prism.Mvvm;
#endregion
namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary
{
    #region
    #endregion
    public class ItineraryVoucher : BindableBase
    {
        #region Class Variables

        private string m_name;
        private bool m_isChecked;

        #endregion

        #region Class Properties

        public string ProductId { get; set; }
        public VoucherType Type { get; set; }
        public IItineraryProduct ItineraryProduct { get; set; }

        public string Name
        {
            get => m_name;
            private set => SetProperty(ref m_name, value);
        }

        public bool IsChecked
        {
            get => m_isChecked;
            set => SetProperty(ref m_isChecked, value);
        }

        #endregion

        #region Enums

        /// <summary>
        /// Kinds of product a voucher can be issued for.
        /// </summary>
        public enum VoucherType
        {
            Hotel,
            Tour,
            Car,
            Excursion,
            Transfer,
            GreenFee
        }

        #endregion

        #region Constructors

        public ItineraryVoucher(string productId, string name, VoucherType type, IItineraryProduct itineraryProduct)
        {
            ProductId = productId;
            Name = name;
            Type = type;
            ItineraryProduct = itineraryProduct;
        }

        #endregion
    }
}
