/*
 * Base drawing element whose Draw draws nothing and returns false unless overridden.
 */
using System.Drawing ; 
using System.Drawing.Printing ; 

namespace RemotePrint
{
	/// <summary>
	/// 标记
	/// </summary>
	public class PrintElement
	{
		public PrintElement()
		{
		}

		public virtual bool Draw(Graphics g)
		{
			return false;
		}
	}
}
