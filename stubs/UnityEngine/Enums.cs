// Stand-in for the Unity engine: enums used by the scripts.
namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum StackTraceLogType { None, ScriptOnly }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Plane = 4, Quad }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum ThreadPriority { BelowNormal = 1 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0 }
    public enum AnimationBlendMode { }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }
    public enum SkinQuality { Auto = 0, Bone1 = 1 }
    public enum MeshTopology { Triangles = 0 }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }
    public enum RenderTextureFormat { Depth = 1, Default = 7 }

    public enum HideFlags
    {
        DontSaveInEditor = 4, DontSaveInBuild = 16,
        DontSave = 52, HideAndDontSave = 61
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English = 10
    }

    public enum TextureFormat
    {
        RGBA32 = 4, ARGB32 = 5
    }

    public enum KeyCode
    {
        Escape = 27,
        F5 = 286
    }
}
