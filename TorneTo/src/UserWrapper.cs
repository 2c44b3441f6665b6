/*
 * Forwards user interaction to a type named "User": login prompts, choice lists with optional
 * images and a verify callback, folder and file pickers, standard message boxes, text input and
 * image display. Each method passes its labels and data through unchanged and casts the target's
 * result. Because the target is chosen by name and argument count, every overload here maps to the
 * target overload with the same number of parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IMoto;

namespace TorneTo
{
	public class UserWrapper : Wrapper, IUser
	{
		private string TAG  { get { return GetType().FullName; } }

		public UserWrapper() : base()
		{
			DefaultAssemblyName = "motoutil";
			WrappedTypeName = "User";
			IsStatic = true;
		}

		public Login ShowLogin()
		{
			return (Login)Invoke("ShowLogin");
		}
		public Login ShowLogin(string title, string prompt, string userNameLabel, string passwordLabel, string okLabel, string cancelLabel)
		{
			// The labels go in the order title, prompt, user name, password, OK, cancel; the
			// target receives them by position, so swapping two here would mislabel the dialog.
			return (Login)Invoke("ShowLogin", new object[] { title, prompt, userNameLabel, passwordLabel, okLabel, cancelLabel} );
		}
		public KeyValuePair<Login, bool> ShowLoginChoice(string title, string prompt, string userNameLabel, string passwordLabel, string defaultChoiceLabel, string alternateChoiceLabel, string cancelLabel)
		{
			// KeyValuePair is a struct, so the result is unboxed; the Login key and the bool value
			// come straight from the target.
			return (KeyValuePair<Login, bool>)Invoke("ShowLoginChoice", new object[] { title, prompt, userNameLabel, passwordLabel, defaultChoiceLabel, alternateChoiceLabel, cancelLabel } );
		}

		public List<string> ShowChoices(List<string> choices)
		{
			return (List<string>)Invoke("ShowChoices", choices);
		}
		public List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, Action<SortedList<string, bool>> verifyCallback)
		{
			// Five, six and seven arguments pick three different target overloads; in each,
			// verifyCallback comes last, after the optional cancel label and image list.
			return (List<string>)Invoke("ShowChoices", new object[] { choices, title, prompt, okLabel, verifyCallback } );
		}
		public List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, string cancelLabel, Action<SortedList<string, bool>> verifyCallback)
		{
			return (List<string>)Invoke("ShowChoices", new object[] { choices, title, prompt, okLabel, cancelLabel, verifyCallback } );
		}
		public List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, string cancelLabel, SortedList<string, Image> imageList, Action<SortedList<string, bool>> verifyCallback)
		{
			return (List<string>)Invoke("ShowChoices", new object[] { choices, title, prompt, okLabel, cancelLabel, imageList, verifyCallback } );
		}

		public string ShowFolderDialog(string prompt)
		{
			return (string)Invoke("ShowFolderDialog", prompt);
		}
		public string ShowFolderDialog(string prompt, string initialDirectory)
		{
			return (string)Invoke("ShowFolderDialog", prompt, initialDirectory);
		}
		public string ShowFileDialog(string title, string fileTypeFilter)
		{
			return (string)Invoke("ShowFileDialog", title, fileTypeFilter);
		}
		public string ShowFileDialog(string title, string fileTypeFilter, string initialDirectory)
		{
			return (string)Invoke("ShowFileDialog", title, fileTypeFilter, initialDirectory);
		}

		public DialogResult YesNo(string prompt, string title)
		{
			// DialogResult is unboxed from the target's return value; the same holds for the other
			// message-box methods below.
			return (DialogResult)Invoke("YesNo", prompt, title );
		}
		public DialogResult YesNoCancel(string prompt, string title)
		{
			return (DialogResult)Invoke("YesNoCancel", prompt, title );
		}
		public DialogResult Ok(string prompt, string title)
		{
			return (DialogResult)Invoke("Ok", prompt, title );
		}
		public DialogResult OkCancel(string prompt, string title)
		{
			return (DialogResult)Invoke("OkCancel", prompt, title );
		}
		public DialogResult RetryCancel(string prompt, string title)
		{
			return (DialogResult)Invoke("RetryCancel", prompt, title );
		}
		public string Input(string prompt, string title)
		{
			return (string)Invoke("Input", prompt, title);
		}
		public string Input(string prompt, string title, string defaultValue)
		{
			// With defaultValue the three-argument target Input is chosen; the two-argument
			// overload above reaches the other one.
			return (string)Invoke("Input", prompt, title, defaultValue);
		}

		public void ShowImage(string title, Image image)
		{
			Invoke("ShowImage", title, image );
		}
	}
}
