/// <summary>
/// String constants for tag names, so that comparisons avoid typos in string literals. Unity needs
/// every tag to be listed in the project's tag settings, and a constant here does not create one.
/// The first seven are Unity's built-in tags. Tag comparison is case-sensitive, so "explosion" must
/// stay lowercase here and in the project.
/// </summary>
public static class Tags
{
    public const string Untagged = "Untagged";
    public const string Respawn = "Respawn";
    public const string Finish = "Finish";
    public const string EditorOnly = "EditorOnly";
    public const string MainCamera = "MainCamera";
    public const string Player = "Player";
    public const string GameController = "GameController";
    public const string Enemy = "Enemy";
    public const string Water = "Water";
    public const string Companion = "Companion";
    public const string Defender = "Defender";
    public const string TargetLookAt = "TargetLookAt";
    public const string Weapon = "Weapon";
    public const string LootBag = "LootBag";
    public const string Ground = "Ground";
    public const string HitBox = "HitBox";
    public const string BlockBox = "BlockBox";
    public const string Prey = "Prey";
    public const string Predator = "Predator";
    public const string SceneStreamer = "SceneStreamer";
    public const string WorldMover = "WorldMover";
    public const string ColliderStreamerManager = "ColliderStreamerManager";
    public const string StreamingLights = "StreamingLights";
    public const string NavMeshRoot = "NavMeshRoot";
    public const string explosion = "explosion";
    public const string Mount = "Mount";
}
