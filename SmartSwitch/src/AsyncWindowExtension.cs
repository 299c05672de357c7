/*
 * Adds ShowDialogAsync to windows; it queues the modal ShowDialog on the window's dispatcher and
 * returns a task completed with the dialog result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Smart_Switch
{
	public static class AsyncWindowExtension
	{
		public static Task<bool?> ShowDialogAsync(this Window self)
		{
			if (self is null)
			{
				throw new ArgumentNullException(nameof(self));
			}

			var completion = new TaskCompletionSource<bool?>();
			_ = self.Dispatcher.BeginInvoke(new Action(() => completion.SetResult(self.ShowDialog())));
			return completion.Task;
		}
	}
}
