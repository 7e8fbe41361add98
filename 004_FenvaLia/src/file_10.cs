namespace FenvaLia
{
	/// <summary>
	/// Factory for empty fight nodes.
	/// </summary>
	public interface NodeCreator
	{
		FightNode NewNode ();
	}

	/// <summary>
	/// Returns a bool that the caller decides how to use.
	/// </summary>
	public delegate bool NodeExecutor (FightNode pk);
}
