/*
 * Updates Android style resource id values through ResourceIdManager before Style is first
 * accessed.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Android.Runtime;

namespace EvmeRio.Droid
{
	public partial class Resource
	{
		public partial class Style
		{
			static Style()
			{
				ResourceIdManager.UpdateIdValues();
			}
			/// <summary>
			/// Private constructor keeps Style from being instantiated.
			/// </summary>
			private Style()
			{
			}
		}
	}
}
