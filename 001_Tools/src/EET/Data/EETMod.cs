namespace Tools.EET.Data
{
	/// <summary>
	/// Rezim trzby (atribut rezim): 0 - bezny, 1 - zjednoduseny.
	/// </summary>
	public enum EETMod
	{
		Standard = 0,
		Simplified = 1
	}
}
