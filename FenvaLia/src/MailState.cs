/*
 * Mail states by position: Unread is 0, Read is 1 and Done is 2.
 */
namespace FenvaLia
{
	public enum MailState
	{
		Unread,
		Read,
		Done
	}
}
