namespace RenewKnife.Core
{
    /// <summary>Предложение на рынке: конкретный нож, его цена и подсказки о нём.</summary>
    public sealed class MarketOffer
    {
        /// <summary>
        /// Holds the state object itself, so later changes to it show through this offer.
        /// </summary>
        public KnifeState Knife;
        public int Price;

        /// <summary>Ключ подсказки о ноже.</summary>
        public string HintKey;
        /// <summary>Ключ подсказки о детали.</summary>
        public string PartHintKey;
    }
}
