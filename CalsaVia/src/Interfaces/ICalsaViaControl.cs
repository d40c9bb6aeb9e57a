/*
 * Declares a bindable control: a data field, an ID and a data-binding event.
 */
using System;
namespace CalsaVia.Interfaces
{
	public interface ICalsaViaControl
	{
		string DataField {get; set;}
		string ID {get; set;}
		event EventHandler DataBinding;
		void OnDataBinding(EventArgs e);

	}
}
