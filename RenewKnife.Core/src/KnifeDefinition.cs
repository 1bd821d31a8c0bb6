using System.Collections.Generic;
using UnityEngine;
namespace RenewKnife.Core
{
/// <summary>
/// Static data for one knife type. Its Id ties it to the description entry registered in
/// CoreStrings.
/// </summary>
public sealed class KnifeDefinition
{
    public string Id;
    public string NameKey;

    /// <summary>The key of the knife's flavour text, derived from its Id.</summary>
    public string DescKey
    {
        // Built on every read, so changing Id changes this key while NameKey keeps whatever it was
        // set to. For example, Id "puukko" gives "knife.puukko.desc".
        get { return "knife." + Id + ".desc"; }
    }

    /// <summary>Level that unlocks the knife.</summary>
    public int Level;

    public KnifeCategory Category;

    /// <summary>Target blade angle in degrees.</summary>
    public float TargetAngleDeg;

    public int Difficulty;

    public int BasePrice;

    public float BladeLengthCm;

    public bool SingleBevel;

    public bool Serrated;

    public bool Folding;

    public bool Automatic;

    public float MudBias;

    public float RustBias;

    public float ChipBias;

    /// <summary>The mechanism the knife has.</summary>
    public MechanismKind Mechanism;

    /// <summary>What the handle is made of.</summary>
    public HandleMaterial HandleMaterial;

    /// <summary>How many rivets the knife has.</summary>
    public int RivetCount;

    /// <summary>The kind of dirt the handle carries, which decides how it is cleaned.</summary>
    public HandleGrimeKind Grime;

    public float GrimeBias;

    public float StiffBias;

    public float LooseBias;

    public float CrackBias;

    public float BentTipBias;

    public float MissingBias;

    /// <summary>The parts the knife comes with; a definition starts with none and is given the ones it has.</summary>
    public List<KnifePartKind> Parts = new List<KnifePartKind>();

    /// <summary>
    /// False when Parts is null or does not hold the part. The null test comes first, so a cleared
    /// list reads as no parts instead of throwing.
    /// </summary>
    public bool HasPart(KnifePartKind part)
    {
        return Parts != null && Parts.Contains(part);
    }

    /// <summary>The knife's signature damage.</summary>
    public DamageKind Signature = DamageKind.DullEdge;

    public bool Outdoor;
}
}
