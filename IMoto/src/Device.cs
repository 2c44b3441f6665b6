using System;
using System.Collections.Generic;

namespace IMoto
{
	/// <summary>
	/// A connected phone and what has been read from it.
	/// </summary>
	public interface IDevice : IComparable<IDevice>
	{
		SortedList<DeviceDataType, string> Data { get; }
		string GetData(DeviceDataType type);
		string GetLogSerialNumber();
		int DeviceIndex { get; }
		int PortNumber { get; }
		string SerialNumber { get; }
		string Model { get; }
		SortedList<string, string> ModelDetails { get; }
		string LatestFlashId { get; }
		string LatestFlexId { get; }
		bool Disconnected { get; set; }
	}

	/// <summary>
	/// Finds the connected phones and reads their data.
	/// </summary>
	public interface IDeviceManager
	{
		void ReadDeviceData(IDevice device, string model);
	}

	/// <summary>
	/// Values shared between the steps of a recipe and the host, by name.
	/// </summary>
	public interface ICache
	{
		T Read<T>(string key);
		T Read<T>(string key, T defaultValue);
		void Store<T>(string key, T value);
		bool Contains(string key);
	}

	/// <summary>
	/// The host application.
	/// </summary>
	public interface IApp
	{
		string Version { get; }
		void Exit();
	}

	/// <summary>
	/// The options of a named application.
	/// </summary>
	public interface IAppOptions
	{
		ICache Cache { get; }
	}

	/// <summary>
	/// A client of the command server of the test application on the phone.
	/// </summary>
	public interface ICommServerClient
	{
		void SetEndPoint(string ip);
		void Connect();
		void SendCommand(string command, string data);
		SortedList<string, string> SendCommand(string command);
	}

	public interface ICitUser
	{
	}

	public interface IAdb
	{
	}

	/// <summary>
	/// The items read from a device. Where two parts spell one item differently, both names
	/// stand for the same item.
	/// </summary>
	public enum DeviceDataType
	{
		SerialNumber,
		SerialNumber2,
		SERIAL_NUMBER_2 = SerialNumber2,
		SerialNumber3,
		SERIAL_NUMBER_ESN,
		SERIAL_NUMBER_IDEN,
		Meid,
		SERIAL_NUMBER_MEID = Meid,
		ProgrammedSerial,
		SerialToLog,
		LogSerialNumber,
		PCBANumber,
		TrackID,
		TracId = TrackID,
		FlashVersion,
		FlexVersion,
		FSGVersion,
		FsgVersion = FSGVersion,
		SW_BUILD_DISPLAY_ID,
		McVer = SW_BUILD_DISPLAY_ID,
		FingerPrint,
		FingerprintAndBlur,
		MSKU,
		XcvrModel,
		RoCarrier,
		Cid,
		SimlockPasscode,
		DISPLAY_BARCODE_MAC_ADDRESS,
		DISPLAY_BARCODE_BLUETOOTH_ADDRESS,
		DISPLAY_BARCODE_SSF_VALUE,
	}
}
