/*
 * Adds a MessageCreator, built from MemberName before any setter runs.
 */
using mirorio.protocols;

namespace mirorio
{
	public class Initializer : ProtocolInitializer
	{
		public Initializer(): base()
		{
				MessageCreator = new MessageCreator(MemberName);
		}
	}
}
