using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace IMoto
{
	/// <summary>
	/// The application log.
	/// </summary>
	public interface ILog
	{
		void Assert(string tag, bool value, string message);
		void Critical(string tag, string message);
		void Error(string tag, string message);
		void Warning(string tag, string message);
		void Info(string tag, string message);
		void Debug(string tag, string message);
		void Verbose(string tag, string message);
		void Log(LogLevel level, string tag, string message);
		string GenerateErrorReport(string folder, string tag);
		string OutputMemoryLog();
		void ShowLogViewer();
	}

	/// <summary>
	/// Files and folders of the application's storage.
	/// </summary>
	public interface IFile
	{
		Stream ReadStream(string filePath);
		Stream WriteStream(string filePath);
		Stream WriteStream(string filePath, FileMode mode);
		void CopyStream(Stream input, Stream output);
		void CopyStream(Stream input, Stream output, Func<byte[], byte[]> modifier);
		string ReadText(string filePath);
		void WriteText(string filePath, string text);
		bool Exists(string filePath);
		long FileSize(string filePath);
		void Delete(string filePath);
		void Remove(string folderPath);
		string StorageDirName { get; set; }
		string CommonStorageDir { get; }
		string ResourceNameToFilePath(string name, string extension);
		string ResourceNameToFilePathMulti(string name, List<string> extensions);
		string TempFolder();
		string PathJoin(string path1, string path2);
		void MirrorFiles(string sourcePath, string destinationPath);
		List<string> FindFiles(string searchPattern, string path, bool recursive);
		string Uuid();
		string FakeUid(string seed);
		void FileCopy(string source, string destination, bool overwrite);
		List<string> FindApps();
	}

	/// <summary>
	/// Background work and waiting.
	/// </summary>
	public interface IThread
	{
		void Run(ThreadStart task);
		void Run(ThreadStart task, bool setSta);
		void Run<ReturnValue>(Func<ReturnValue> task, Action<ReturnValue> callback);
		void Run<ReturnValue>(Func<ReturnValue> task, Action<ReturnValue> callback, bool setSta);
		ReturnValue RunAndWait<ReturnValue>(Func<ReturnValue> task);
		ReturnValue RunAndWait<ReturnValue>(Func<ReturnValue> task, bool setSta);
		Thread RunThread(ThreadStart task);
		Thread RunThread(ThreadStart task, bool setSta);
		void Wait( TimeSpan waitTime );
		bool Wait( TimeSpan waitTime, Checker<bool> returnIfTrue );
		ReturnType Wait<ReturnType>( TimeSpan waitTime, Checker<ReturnType> checker, ReturnType valueToWaitFor );
		Checker<ReturnType> AddDelay<ReturnType>( Checker<ReturnType> checker, ReturnType valueToWaitFor, TimeSpan delay );
	}

	/// <summary>
	/// Encryption, hashes and secret codes.
	/// </summary>
	public interface ISecurity
	{
		void Encrypt(byte[] key, CryptoType type, Stream inputData, Stream outputData);
		void Decrypt(byte[] key, CryptoType type, Stream inputData, Stream outputData);
		void Encrypt(byte[] key, byte[] hardcodedIv, CryptoType type, Stream inputData, Stream outputData);
		void Decrypt(byte[] key, byte[] hardcodedIv, CryptoType type, Stream inputData, Stream outputData);
		byte[] RandomBytes(int length);
		string Hash(string input);
		bool HashCheck(string input, string existingHash);
		string SecretCode(string input);
		string SecretDateCode(DateTime input);
		string SecretCodeCheck(string code);
		DateTime SecretDateCodeCheck(string code);
		string GetMD5Hash(byte[] inputBytes);
		string EncryptString(string plaintextString);
		string DecryptString(string encryptedString);
		bool IntegrityCheck();
	}

	/// <summary>
	/// Dialogs shown to the user.
	/// </summary>
	public interface IUser
	{
		Login ShowLogin();
		Login ShowLogin(string title, string prompt, string userNameLabel, string passwordLabel, string okLabel, string cancelLabel);
		KeyValuePair<Login, bool> ShowLoginChoice(string title, string prompt, string userNameLabel, string passwordLabel, string defaultChoiceLabel, string alternateChoiceLabel, string cancelLabel);
		List<string> ShowChoices(List<string> choices);
		List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, Action<SortedList<string, bool>> verifyCallback);
		List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, string cancelLabel, Action<SortedList<string, bool>> verifyCallback);
		List<string> ShowChoices(List<string> choices, string title, string prompt, string okLabel, string cancelLabel, SortedList<string, Image> imageList, Action<SortedList<string, bool>> verifyCallback);
		string ShowFolderDialog(string prompt);
		string ShowFolderDialog(string prompt, string initialDirectory);
		string ShowFileDialog(string title, string fileTypeFilter);
		string ShowFileDialog(string title, string fileTypeFilter, string initialDirectory);
		DialogResult YesNo(string prompt, string title);
		DialogResult YesNoCancel(string prompt, string title);
		DialogResult Ok(string prompt, string title);
		DialogResult OkCancel(string prompt, string title);
		DialogResult RetryCancel(string prompt, string title);
		string Input(string prompt, string title);
		string Input(string prompt, string title, string defaultValue);
		void ShowImage(string title, Image image);
	}

	/// <summary>
	/// Translation of the texts shown to the user.
	/// </summary>
	public interface ILocale
	{
		void SetDefaultCulture();
		SortedList<string, string> Xlations { get; set; }
		string Xlate(string text);
		SortedList<string, string> FriendlyNames { get; }
		string FriendlyName(string text);
		void XlateUx(Control control);
	}

	/// <summary>
	/// Images, icons and control helpers.
	/// </summary>
	public interface IGraphics
	{
		Icon MotoIcon { get; }
		Image MotoLogo { get; }
		MotoColor MotoColor { get; set; }
		Image FindResourceImage(ResourceImageType type, string name);
		Image ScreenShot();
		Image Barcode(string serialNumber);
		Image ResizeImage(Image image, PictureBox box, bool maintainAspectRatio);
		Image ResizeImage(Image image, Size newSize);
		Image JoinImages(List<Image> images);
		void CloneControl(Control baseControl, Control newControl);
		void TextInvoke(Control control, string text);
		void TextInvoke(Control control, string text, bool addHover);
		ProcessUpdate TextSetter(Control control);
		void ControlInvoke(Control control, Action method);
	}

	/// <summary>
	/// Plain web access.
	/// </summary>
	public interface INet
	{
		string WebRequest(string url);
		TimeSpan NistTimeOffset();
		void Browser(string url);
		long CheckSize(string url);
		long CheckSize(string url, SortedList<string, string> headers);
		void WebHit(string screen);
	}

	/// <summary>
	/// Status reports of the services the application depends on.
	/// </summary>
	public interface IHealthCheck
	{
		void ReportStatus(HealthStatus status);
		List<HealthStatus> CheckStatus();
	}

	/// <summary>
	/// Named message channels.
	/// </summary>
	public interface IMessages
	{
		void CreateChannel(string channelName, Func<string, string> handler);
		bool IsChannelOpen(string channelName);
		string SendMessage(string channelName, string message);
	}

	/// <summary>
	/// A CSV table, each row keyed by header.
	/// </summary>
	public interface ICsvFile
	{
		List<string> Headers { get; set; }
		List<List<string>> Rows { get; }
		SortedList<string, string> this[int index] { get; }
		void LoadFile(string fileName);
		void Load(string csvText);
		void SaveFile(string fileName);
		void SaveFile(string fileName, bool writeHeaders);
	}

	/// <summary>
	/// A request for files to download.
	/// </summary>
	public interface IDownloadRequest
	{
		Login Credentials { get; }
		string AppName { get; }
		string AppVersion { get; }
		string FormatVersion { get; }
		string RequestType { get; }
		string Json { get; }
		bool Available { get; }
		List<SortedList<string, string>> Downloads { get; }
		void Send();
		void AddDownload(string name, string remoteUrl, string localFile, bool unzip, bool createFolder);
		void Load(string jsonContent);
	}

	/// <summary>
	/// A string cache whose entries may expire.
	/// </summary>
	public interface ITimedCache : IDictionary<string, string>
	{
		void Add(string key, string value, TimeSpan expiration);
	}

	/// <summary>
	/// Conversions between text, bytes, streams and serial numbers.
	/// </summary>
	public interface IConvert
	{
		byte[] AsciiToBytes(string text);
		string BytesToAscii(byte[] bytes);
		string BytesToHex(byte[] bytes);
		Stream BytesToStream(byte[] bytes);
		string CalculateCheckDigit(string serialNumber);
		byte[] HexToBytes(string hex);
		byte[] StreamToBytes(Stream stream);
		string ToPEsn(string meid);
		SerialNumberType ToSerialNumberType(string serialNumber);
		byte[] UShortToBytes(ushort value);
		string ToString(string name, List<KeyValuePair<string, object>> values);
	}

	/// <summary>
	/// Objects to and from text.
	/// </summary>
	public interface ISerialize
	{
		string DumpString(object value);
		T LoadString<T>(string text);
	}

	/// <summary>
	/// Compression of byte blocks.
	/// </summary>
	public interface IZip
	{
		byte[] Compress(byte[] data);
		byte[] Extract(byte[] data);
	}

	public enum MotoColor
	{
	}

	public enum ResourceImageType
	{
	}
}
