/*
 * Declares plain data carriers for auction events and knife ratings, plus the bidder and auction
 * event kind enums. The structs hold only public fields and no logic, so the code that fills them
 * decides what each value means.
 */
using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>
    /// A default AuctionEvent has Kind Comment, Bidder Chef, Amount 0 and a null TextKey.
    /// </summary>
    public struct AuctionEvent
    {
        public AuctionEventKind Kind;
        public BidderKind Bidder;
        public int Amount;
        public string TextKey;
    }

    public enum BidderKind { Chef, Butcher, Reseller, Adamec, Svoboda, Danek }
    public enum AuctionEventKind { Comment, Bid, NoBids, Sold, GiveUp, WinnerRemark }

    public struct KnifeRating
    {
        public float Cleanliness;
        public float Repair;
        public float Sharpness;
        public float Symmetry;
        public float Overall;
        public float QualityMultiplier;
        public float RustTraces;
        public float Scratches;
        public float BaseMultiplier;
        public float ConditionFactor;
        public bool PriceCapped;
    }
}
