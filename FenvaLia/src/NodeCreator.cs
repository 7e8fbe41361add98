/*
 * A factory contract with a single method that returns a FightNode.
 */
namespace FenvaLia
{
	public interface NodeCreator
	{
		FightNode NewNode ();
	}
}
