// Placeholders for the Spine runtime and SimpleFramework (outside code, not here): one empty type in
// each namespace so that the `using` lines of AccelerateSunUI.cs and Apple.cs resolve; nothing calls them.
namespace Spine.Unity
{
    public class SkeletonGraphic
    {
    }
}

namespace SimpleFramework
{
    public class Util
    {
    }
}
