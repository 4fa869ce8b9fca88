/*
 * Plain holder of holiday-deal display text, with the price kept as a ready-formatted string and
 * no JSON mapping or logic.
 */
namespace MelvaDex.CommonCode.Models
{
    public class HolidayDeal
    {
        public string Destination { get; set; }
        public string Offer { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
        
    }
}
