using Xunit; [CollectionDefinition("Game", DisableParallelization = true)] public class GameCollection { }
