using Zenlarel;

/// <summary>
/// Console module registered at start; it has no members of its own yet, only the listeners every
/// Module offers.
/// </summary>
public class ConsoleUtil : Module
{
}
