/*
 * Picks the DataTemplate used to render each entry of an itinerary product list. Items that are
 * ItineraryProductViewModelBase view models are matched on the runtime type of their
 * ItineraryProduct, and FlightInfo products are split further by their Type string. Anything else
 * falls back to UnknownProductDataTemplate. The templates are plain settable properties, so the
 * view using this selector has to assign them, and any left unset makes the selector return null
 * for that case.
 */
using System;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.DataTemplateSelectors
{
    //https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/templates/data-templates/selector
    public class ItineraryProductListDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TourStartDataTemplate { get; set; }
        public DataTemplate TourEndDataTemplate { get; set; }
        public DataTemplate CarStartDataTemplate { get; set; }
        public DataTemplate CarEndDataTemplate { get; set; }
        public DataTemplate HotelStartDataTemplate { get; set; }
        public DataTemplate HotelEndDataTemplate { get; set; }
        public DataTemplate ExcursionDataTemplate { get; set; }
        public DataTemplate TransferStartDataTemplate { get; set; }
        public DataTemplate TransferEndDataTemplate { get; set; }
        public DataTemplate MeetAndGreetDataTemplate { get; set; }
        public DataTemplate GreenFeeDataTemplate { get; set; }
        public DataTemplate FlightDataTemplate { get; set; }
        public DataTemplate RailDataTemplate { get; set; }
        public DataTemplate BoatDataTemplate { get; set; }
        public DataTemplate FlightTransferDataTemplate { get; set; }
        public DataTemplate UnknownProductDataTemplate { get; set; }

        /// <summary>
        /// Tests run top to bottom and the first match wins. Because `is` also matches derived
        /// classes, a product type deriving from one listed earlier would get the earlier template,
        /// so branch order matters when adding a type.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var type = item.GetType();

            // Items that are not product view models, such as any other row type in the same list,
            // get UnknownProductDataTemplate from the final else.
            if (item is ItineraryProductViewModelBase viewModel)
            {
                if (viewModel.ItineraryProduct is TourStart)
                {
                    return TourStartDataTemplate;
                }
                else if (viewModel.ItineraryProduct is TourEnd)
                {
                    return TourEndDataTemplate;
                }
                else if (viewModel.ItineraryProduct is CarStart)
                {
                    return CarStartDataTemplate;
                }
                else if (viewModel.ItineraryProduct is CarEnd)
                {
                    return CarEndDataTemplate;
                }
                else if (viewModel.ItineraryProduct is HotelStart)
                {
                    return HotelStartDataTemplate;
                }
                else if (viewModel.ItineraryProduct is HotelEnd)
                {
                    return HotelEndDataTemplate;
                }
                else if (viewModel.ItineraryProduct is Excursion)
                {
                    return ExcursionDataTemplate;
                }
                else if (viewModel.ItineraryProduct is TransferStart)
                {
                    return TransferStartDataTemplate;
                }
                else if (viewModel.ItineraryProduct is TransferEnd)
                {
                    return TransferEndDataTemplate;
                }
                else if (viewModel.ItineraryProduct is MeetAndGreet)
                {
                    return MeetAndGreetDataTemplate;
                }
                else if (viewModel.ItineraryProduct is GreenFee)
                {
                    return GreenFeeDataTemplate;
                }
                else if (viewModel.ItineraryProduct is FlightInfo)
                {
                    // FlightInfo covers several transport kinds told apart by Type. The string
                    // comparisons are exact and case-sensitive, so for example "f" would not match
                    // "F".
                    var flightInfo = viewModel.ItineraryProduct as FlightInfo;
                    if (flightInfo.Type == "F")
                    {
                        return FlightDataTemplate;
                    }
                    else if(flightInfo.Type == "R")
                    {
                        return RailDataTemplate;
                    }
                    else if(flightInfo.Type == "B")
                    {
                        return BoatDataTemplate;
                    }
                    else
                    {
                        // Any Type other than "F", "R" or "B", including null or empty, lands
                        // here.
                        return FlightTransferDataTemplate;
                    }
                }
                else
                {
                    // A view model whose ItineraryProduct is null or of an unlisted type fails
                    // every `is` test and ends up here.
                    return UnknownProductDataTemplate;
                }
            }
            else
            {
                return UnknownProductDataTemplate;
            }
        }
    }
}
