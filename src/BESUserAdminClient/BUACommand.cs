/*
 * A singly linked list node: each command holds its arguments and the next command.
 */
namespace VelneTro.BRK.BESUserAdminClient
{
	public class BUACommand
	{
		public BUACommand nextCommand;
		public string[] arguments;

		public BUACommand(string[] args)
		{
			arguments = args;
		}
	}
}
