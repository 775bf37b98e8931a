/*
 * Fluent menu-building contract. Each Add returns the builder so calls chain, and a selectable
 * entry takes either an async handler with an optional enable check or a plain action.
 */
using System;
using System.Threading.Tasks;

namespace Jaltelio.DST.Presentation.ViewModels
{
	public interface IMenuBuilder
	{
		#region methods

		IMenuBuilder AddCaption(string captionStringId);

		IMenuBuilder AddSeparator();

		IMenuBuilder AddSelectable(string id, Uri iconUri, string captionStringId, Func<Task> onSelectedAsync, Func<bool> canSelect = null);

		IMenuBuilder AddSelectable(string id, Uri iconUri, string captionStringId, Action onSelected);

		#endregion methods
	}
}
