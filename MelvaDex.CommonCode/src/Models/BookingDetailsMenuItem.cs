/*
 * Pairs a menu entry's title and icon with the Action run when it is chosen.
 */
using System;

namespace MelvaDex.CommonCode.Models
{
    public class BookingDetailsMenuItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Action Execute { get; set; }
    }
}
