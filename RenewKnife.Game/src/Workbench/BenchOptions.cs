namespace RenewKnife.Game.Workbench
{
    /// <summary>The player's bench options. GameSettings loads and stores them.</summary>
    public static class BenchOptions
    {
        public static PressureMode Pressure { get; set; } = PressureMode.Hold;
        public static bool ShowSparks { get; set; } = true;
        public static bool AngleHelp { get; set; } = true;
    }
}
