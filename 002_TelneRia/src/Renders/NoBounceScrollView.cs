/*
 * A ScrollView subclass that adds no behaviour beyond an empty constructor.
 */
using Xamarin.Forms;

namespace Telneria.Renders
{
	public class NoBounceScrollView : ScrollView
	{
		#region Contructors
		public NoBounceScrollView()
		{
		}
		#endregion
	}
}
