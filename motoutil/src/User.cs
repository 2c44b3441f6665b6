using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IMoto;
using DialogResult = IMoto.DialogResult;

namespace Moto
{
	/// <summary>
	/// Dialogs shown to the user. Unattended (no display, or the environment variable MOTO_ANSWERS
	/// names an answers file) a dialog blocks nobody: it is answered from the file, whose lines are
	/// "title or prompt=answer" (a dialog's title is looked up first, then its prompt). An answer is
	/// the text typed, the button's name (Yes, No, OK, Cancel, Retry), "user:password" for a login,
	/// or choices separated by commas. A dialog without an answer gets its default text, or No or
	/// Cancel, or no login. Each answer given is logged.
	/// </summary>
	public class User
	{
		private static string TAG { get { return "Moto.User"; } }

		/// <summary>
		/// Whether windows can be shown: on Windows, or where DISPLAY names an X display.
		/// </summary>
		public static bool HasDisplay
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")); }
		}

		private static bool Unattended
		{
			get { return !HasDisplay || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MOTO_ANSWERS")); }
		}

		/// <summary>
		/// The answer for the first of the keys found in the answers file, else null.
		/// </summary>
		private static string Answer(params string[] keys)
		{
			string file = Environment.GetEnvironmentVariable("MOTO_ANSWERS");
			SortedList<string, string> answers = new SortedList<string, string>();
			if (!string.IsNullOrEmpty(file) && System.IO.File.Exists(file))
			{
				foreach (string line in System.IO.File.ReadAllLines(file))
				{
					int equals = line.LastIndexOf('=');
					if (equals > 0)
					{
						answers[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
					}
				}
			}
			foreach (string key in keys.Where(k => !string.IsNullOrEmpty(k)))
			{
				string answer;
				if (answers.TryGetValue(key.Trim(), out answer))
				{
					Logger.Info(TAG, string.Format("Unattended answer to '{0}': {1}", key, answer));
					return answer;
				}
			}
			Logger.Info(TAG, string.Format("Unattended, no answer to '{0}'", string.Join("' / '", keys)));
			return null;
		}

		private static DialogResult Buttons(string prompt, string title, MessageBoxButtons buttons, DialogResult unanswered)
		{
			if (Unattended)
			{
				string answer = Answer(title, prompt);
				return answer == null ? unanswered : (DialogResult)Enum.Parse(typeof(DialogResult), answer, true);
			}
			return (DialogResult)(int)MessageBox.Show(prompt, title, buttons);
		}

		public static DialogResult YesNo(string prompt, string title)
		{
			return Buttons(prompt, title, MessageBoxButtons.YesNo, DialogResult.No);
		}

		public static DialogResult YesNoCancel(string prompt, string title)
		{
			return Buttons(prompt, title, MessageBoxButtons.YesNoCancel, DialogResult.Cancel);
		}

		public static DialogResult Ok(string prompt, string title)
		{
			return Buttons(prompt, title, MessageBoxButtons.OK, DialogResult.OK);
		}

		public static DialogResult OkCancel(string prompt, string title)
		{
			return Buttons(prompt, title, MessageBoxButtons.OKCancel, DialogResult.Cancel);
		}

		public static DialogResult RetryCancel(string prompt, string title)
		{
			return Buttons(prompt, title, MessageBoxButtons.RetryCancel, DialogResult.Cancel);
		}

		public static string Input(string prompt, string title)
		{
			return Input(prompt, title, string.Empty);
		}

		/// <summary>
		/// The text typed, or the default value when the dialog is cancelled.
		/// </summary>
		public static string Input(string prompt, string title, string defaultValue)
		{
			if (Unattended)
			{
				return Answer(title, prompt) ?? defaultValue;
			}
			TextBox text = new TextBox { Text = defaultValue, Width = 360 };
			return Show(title, prompt, "OK", "Cancel", text) == System.Windows.Forms.DialogResult.OK ? text.Text : defaultValue;
		}

		public static Login ShowLogin()
		{
			return ShowLogin("Login", "Please log in", "User name", "Password", "OK", "Cancel");
		}

		/// <summary>
		/// The credentials entered, or null when cancelled.
		/// </summary>
		public static Login ShowLogin(string title, string prompt, string userNameLabel, string passwordLabel, string okLabel, string cancelLabel)
		{
			KeyValuePair<Login, bool> choice = ShowLoginChoice(title, prompt, userNameLabel, passwordLabel, okLabel, null, cancelLabel);
			return choice.Key;
		}

		/// <summary>
		/// The credentials entered and whether the alternate button (true) or the default one was
		/// pressed; no login when cancelled. Unattended, "user:password" answers with the default
		/// button and "user:password:alternate" with the other.
		/// </summary>
		public static KeyValuePair<Login, bool> ShowLoginChoice(string title, string prompt, string userNameLabel, string passwordLabel, string defaultChoiceLabel, string alternateChoiceLabel, string cancelLabel)
		{
			if (Unattended)
			{
				string answer = Answer(title, prompt);
				if (answer == null)
				{
					return new KeyValuePair<Login, bool>(null, false);
				}
				string[] parts = answer.Split(':');
				return new KeyValuePair<Login, bool>(new Login(parts[0], parts.Length > 1 ? parts[1] : string.Empty), parts.Length > 2 && parts[2] == "alternate");
			}
			TextBox user = new TextBox { Width = 360 };
			TextBox password = new TextBox { Width = 360, UseSystemPasswordChar = true };
			System.Windows.Forms.DialogResult result = Show(title, prompt, defaultChoiceLabel, cancelLabel, new Label { Text = userNameLabel, AutoSize = true }, user, new Label { Text = passwordLabel, AutoSize = true }, password, alternateChoiceLabel == null ? null : new Button { Text = alternateChoiceLabel, DialogResult = System.Windows.Forms.DialogResult.Yes });
			if (result == System.Windows.Forms.DialogResult.Cancel)
			{
				return new KeyValuePair<Login, bool>(null, false);
			}
			return new KeyValuePair<Login, bool>(new Login(user.Text, password.Text), result == System.Windows.Forms.DialogResult.Yes);
		}

		public static List<string> ShowChoices(List<string> choices)
		{
			return ShowChoices(choices, "Choices", "Please choose", "OK", "Cancel", null, null);
		}

		public static List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, Action<SortedList<string, bool>> verifyCallback)
		{
			return ShowChoices(choices, title, prompt, okLabel, "Cancel", null, verifyCallback);
		}

		public static List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, string cancelLabel, Action<SortedList<string, bool>> verifyCallback)
		{
			return ShowChoices(choices, title, prompt, okLabel, cancelLabel, null, verifyCallback);
		}

		/// <summary>
		/// The choices checked (none when cancelled). The callback sees every choice's check state
		/// whenever one changes.
		/// </summary>
		public static List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, string cancelLabel, SortedList<string, Image> imageList, Action<SortedList<string, bool>> verifyCallback)
		{
			if (Unattended)
			{
				string answer = Answer(title, prompt) ?? string.Empty;
				return answer.Split(',').Select(c => c.Trim()).Where(choices.Contains).ToList();
			}
			CheckedListBox list = new CheckedListBox { Width = 360, Height = 200, CheckOnClick = true };
			list.Items.AddRange(choices.ToArray());
			list.ItemCheck += (sender, e) =>
			{
				if (verifyCallback != null)
				{
					SortedList<string, bool> states = new SortedList<string, bool>();
					for (int i = 0; i < choices.Count; i++)
					{
						states[choices[i]] = i == e.Index ? e.NewValue == CheckState.Checked : list.GetItemChecked(i);
					}
					verifyCallback(states);
				}
			};
			if (Show(title, prompt, okLabel, cancelLabel, list) != System.Windows.Forms.DialogResult.OK)
			{
				return new List<string>();
			}
			return list.CheckedItems.Cast<string>().ToList();
		}

		public static string ShowFolderDialog(string prompt)
		{
			return ShowFolderDialog(prompt, string.Empty);
		}

		/// <summary>
		/// The folder chosen, or an empty text when cancelled.
		/// </summary>
		public static string ShowFolderDialog(string prompt, string initialDirectory)
		{
			if (Unattended)
			{
				return Answer(prompt) ?? string.Empty;
			}
			using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = prompt, SelectedPath = initialDirectory })
			{
				return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : string.Empty;
			}
		}

		public static string ShowFileDialog(string title, string fileTypeFilter)
		{
			return ShowFileDialog(title, fileTypeFilter, string.Empty);
		}

		/// <summary>
		/// The file chosen, or an empty text when cancelled.
		/// </summary>
		public static string ShowFileDialog(string title, string fileTypeFilter, string initialDirectory)
		{
			if (Unattended)
			{
				return Answer(title) ?? string.Empty;
			}
			using (OpenFileDialog dialog = new OpenFileDialog { Title = title, Filter = fileTypeFilter, InitialDirectory = initialDirectory })
			{
				return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.FileName : string.Empty;
			}
		}

		/// <summary>
		/// Shows the image until closed; unattended, saves it as a PNG in the common storage
		/// folder's Images folder.
		/// </summary>
		public static void ShowImage(string title, Image image)
		{
			if (Unattended)
			{
				string folder = Path.Combine(File.CommonStorageDir, "Images");
				Directory.CreateDirectory(folder);
				string path = Path.Combine(folder, string.Concat(title.Split(Path.GetInvalidFileNameChars())) + ".png");
				image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
				Logger.Info(TAG, string.Format("Image '{0}' saved to {1}", title, path));
				return;
			}
			Show(title, string.Empty, "OK", null, new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.AutoSize });
		}

		/// <summary>
		/// A dialog with the prompt, the controls one under the other, and the buttons.
		/// </summary>
		private static System.Windows.Forms.DialogResult Show(string title, string prompt, string okLabel, string cancelLabel, params Control[] controls)
		{
			using (Form form = new Form { Text = title, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog })
			{
				FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
				panel.Controls.Add(new Label { Text = prompt, AutoSize = true, MaximumSize = new Size(400, 0) });
				FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
				Button ok = new Button { Text = okLabel, DialogResult = System.Windows.Forms.DialogResult.OK };
				buttons.Controls.Add(ok);
				form.AcceptButton = ok;
				foreach (Control control in controls.Where(c => c != null))
				{
					if (control is Button)
					{
						buttons.Controls.Add(control);
					}
					else
					{
						panel.Controls.Add(control);
					}
				}
				if (cancelLabel != null)
				{
					Button cancel = new Button { Text = cancelLabel, DialogResult = System.Windows.Forms.DialogResult.Cancel };
					buttons.Controls.Add(cancel);
					form.CancelButton = cancel;
				}
				panel.Controls.Add(buttons);
				form.Controls.Add(panel);
				System.Windows.Forms.DialogResult result = form.ShowDialog();
				return result == System.Windows.Forms.DialogResult.None ? System.Windows.Forms.DialogResult.Cancel : result;
			}
		}
	}
}
