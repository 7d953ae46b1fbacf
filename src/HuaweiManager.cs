using Zenlarel;

/// <summary>
/// Module registered for the Huawei channel, beside IOSToUnity's HW calls; it has no members of its
/// own yet, only the listeners every Module offers.
/// </summary>
public class HuaweiManager : Module
{
}
