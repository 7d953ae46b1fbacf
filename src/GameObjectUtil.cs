using Zenlarel;

/// <summary>
/// The first module GameMain registers; it has no members of its own yet, only the listeners
/// every Module offers.
/// </summary>
public class GameObjectUtil : Module
{
}
