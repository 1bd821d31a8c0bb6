namespace RenewKnife.Game.KnifeModel
{
    /// <summary>Vizuál dílu.</summary>
    public enum PartLook { HandleMaterial, Steel, Brass, Bristles }
}
