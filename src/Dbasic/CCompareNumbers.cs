/*
 * Orders the scripts' numbers by value; this program declares one and sorts nothing with it.
 */
namespace Dbasic
{
	public class CCompareNumbers
	{
	}
}
