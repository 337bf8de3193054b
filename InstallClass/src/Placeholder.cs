/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
namespace InstallClass
{
	public class Placeholder
	{
		public Placeholder()
		{
		}
	}
}
