/*
 * Converts calibration sweep segment payloads to byte lists and parses them back for the
 * sequence-build commands. Each type pairs a getData, which appends fields in a fixed order, with
 * a setData, which reads the same order from offset 0 and returns how many bytes it consumed.
 * Count fields and option bytes decide how many values follow, so they must agree with the list
 * contents before serializing. Nested payloads are parsed from a copy of the remaining bytes taken
 * with GetRange, and the parent adds the returned count to its own index. Every getResponseSize
 * shown returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
  public partial class ConfigAndExecuteCalSweep : RfCommand
  {
    #region MultiRxConfigAndMeasVersion1

    public partial class EnhSweepSegment
    {
      public partial class MultiRxConfigAndMeasVersion1 : MultiRxConfigAndMeasVersion_Base
      {
        public ushort AccumulationTime { get; set; }

        /// <summary>
        /// Holds the value written as the last field; calcAndSetPayloadSize derives it from the
        /// serialized length.
        /// </summary>
        public ushort PayloadSize { get; set; }
        /// <summary>
        /// Lists start empty. setData clears and refills them, but getData indexes into them, so
        /// callers must fill them to match NumberOfPaths and the enabled gain states first.
        /// </summary>
        public MultiRxConfigAndMeasVersion1()
        {
          SignalPaths = new List<uint>();
          RfmDevices = new List<ushort>();
          AntennaPorts = new List<ushort>();
          Reserved = new List<ushort>();
          MaxLimits = new List<List<short>>();
          MinLimits = new List<List<short>>();
          PwrModes = new List<byte>();
          ExpectedRxAgcs = new List<short>();
        }

        /// <summary>
        /// Writes the header, then one block per path, then the shared per-gain-state arrays, then
        /// the trailing settings, in the same order setData reads them.
        /// </summary>
        public override List<byte> getData()
        {
          List<byte> l = new List<byte>();
          l.Add(Band);
          l.Add(SubBand);
          l.Add(this.MeasurementType);
          l.Add(this.MeasurementPurpose);
          l.Add(GainStateBitmaskUShort);
          l.Add(NumberOfPaths);
          for (int i = 0; i < NumberOfPaths; i++)
          {
            l.Add(SignalPaths[i]);
            l.Add(this.RfmDevices[i]);
            l.Add(this.AntennaPorts[i]);
            l.Add(this.Reserved[i]);
            // The limit lists hold entries only for enabled gain states, so a separate counter is
            // used instead of j. For example, with only bits 1 and 3 set, j=1 reads entry 0 and
            // j=3 reads entry 1.
            int index = 0;
            for (int j = 0; j < 8; j++)
            {
              if (GainStateBitmask[j] == true)
              {
                l.Add(MaxLimits[i][index]);
                l.Add(MinLimits[i][index]);
                index++;
              }
            }
          }
          // PwrModes and ExpectedRxAgcs are written once for all paths, with one entry per enabled
          // gain state, so they must hold at least that many items.
          int index1 = 0;
          for (int j = 0; j < 8; j++)
          {
            if (GainStateBitmask[j] == true)
            {
              l.Add(PwrModes[index1]);
              index1++;

            }
          }
          index1 = 0;
          for (int j = 0; j < 8; j++)
          {
            if (GainStateBitmask[j] == true)
            {
              l.Add(ExpectedRxAgcs[index1]);
              index1++;

            }
          }
          l.Add(this.FlushToNv);
          l.Add(this.LimitType);
          l.Add(AgcSettingTime);
          l.Add(AccumulationTime);
          l.Add(PayloadSize);

          return l;
        }
        /// <summary>
        /// Parses the layout written by getData and returns the number of bytes consumed.
        /// </summary>
        public override int setData(List<byte> data)
        {
          int index = 0;

          // Band takes two bytes, while SubBand and the two measurement fields take one byte each.
          Band = data.ToUInt16(index);
          index += 2;
          SubBand = data[index++];
          MeasurementType = data[index++];
          MeasurementPurpose = data[index++];
          // The gain-state loops below test GainStateBitmask, so this mask has to be read before
          // any per-path block.
          GainStateBitmaskUShort = data.ToUInt16(index);
          index += 2;
          NumberOfPaths = data.ToUInt16(index);
          index += 2;
          // Clearing keeps a second parse from appending to the results of an earlier one.
          SignalPaths.Clear();
          RfmDevices.Clear();
          AntennaPorts.Clear();
          Reserved.Clear();
          MaxLimits.Clear();
          MinLimits.Clear();
          // Each path takes 10 fixed bytes plus 4 bytes per enabled gain state. With 2 paths and 3
          // enabled states, this section is 2 × (10 + 12) = 44 bytes.
          for (int i = 0; i < NumberOfPaths; i++)
          {
            SignalPaths.Add(data.ToUInt32(index));
            index += 4;
            RfmDevices.Add(data.ToUInt16(index));
            index += 2;
            AntennaPorts.Add(data.ToUInt16(index));
            index += 2;
            Reserved.Add(data.ToUInt16(index));
            index += 2;
            MaxLimits.Add(new List<short>());
            MinLimits.Add(new List<short>());
            for (int j = 0; j < 8; j++)
            {
              if (GainStateBitmask[j] == true)
              {
                MaxLimits[i].Add(data.ToInt16(index));
                index += 2;
                MinLimits[i].Add(data.ToInt16(index));
                index += 2;

              }
            }
          }
          
          // Each power mode is one byte; each expected AGC value that follows is two signed bytes.
          PwrModes.Clear();
          for (int j = 0; j < 8; j++)
          {
            if (GainStateBitmask[j] == true)
            {
              PwrModes.Add(data[index++]);
              

            }
          }
          ExpectedRxAgcs.Clear();
          for (int j = 0; j < 8; j++)
          {
            if (GainStateBitmask[j] == true)
            {
              ExpectedRxAgcs.Add(data.ToInt16(index));
              index+=2;

            }
          }

          FlushToNv = data[index++];
          LimitType = data[index++];
          AgcSettingTime = data.ToUInt16(index);
          index += 2;
          AccumulationTime = data.ToUInt16(index);
          index += 2;
          PayloadSize = data.ToUInt16(index);
          index += 2;

          return index; //read all
        }
        public override int getResponseSize()
        {
          // There are no response from e7 for this command
          return 0;
        }

        /// <summary>
        /// Serializes the whole command and stores its length plus one in PayloadSize.
        /// </summary>
        public void calcAndSetPayloadSize()
        {
          
          // Resetting first means the PayloadSize value serialized in the next step does not
          // depend on a stale size.
          PayloadSize = 0;
          List<byte> i = getData();
          // The serialized list already includes the two PayloadSize bytes. If getData yields 40
          // bytes, PayloadSize becomes 41.
          this.PayloadSize = (ushort)(i.Count + 1);
        }

      }


      #endregion MultiRxConfigAndMeasVersion1

    #region SeqBuildFdRsb
    /// <summary>
    /// Fixed-length payload: 1 + 2 + 1 + 2 + 2 + 1 + 2 + 2 = 13 bytes, which is what setData
    /// returns on a full parse.
    /// </summary>
    public class SeqBuildFdRsb : SeqBuildPayload
    {
      public byte Version { get; set; }
      public ushort ActionMask { get; set; }
      public byte LnaGainState { get; set; }
      public ushort WtrAdcSettingTime { get; set; }
      public ushort AccumulationTime { get; set; }
      public byte MeasurementType { get; set; }
      public short PreCalRSBLimit { get; set; }
      public short PostCalRSBLimit { get; set; }

      public SeqBuildFdRsb()
      {
      }

      public override List<byte> getData()
      {
        List<byte> l = new List<byte>() { Version};
        l.Add(ActionMask);
        l.Add(LnaGainState);
        l.Add(WtrAdcSettingTime);
        l.Add(AccumulationTime);
        l.Add(MeasurementType);
        // The two RSB limits are signed 16-bit values, unlike the unsigned timing fields before
        // them.
        l.Add(PreCalRSBLimit);
        l.Add(PostCalRSBLimit);
        return l;
      }

      public override int setData(List<byte> data)
      {
        int index = 0;
        Version = data[index++];        
        ActionMask = data.ToUInt16(index);
        index += 2;
        LnaGainState = data[index++];
        WtrAdcSettingTime = data.ToUInt16(index);
        index += 2;
        AccumulationTime = data.ToUInt16(index);
        index += 2;
        MeasurementType = data[index++];
        PreCalRSBLimit = data.ToInt16(index);
        index += 2;
        PostCalRSBLimit = data.ToInt16(index);
        index += 2;

        return index;
      }

      public override int getResponseSize()
      {
        return 0;
      }
    }
    #endregion SeqBuildFdRsb

    #region SeqBuildAptCal
    /// <summary>
    /// The first byte selects which body follows. Type 0 uses the full bias linearizer and type 1
    /// uses the APT linearizer; any other type throws on both write and read.
    /// </summary>
    public class SeqBuildAptCal : SeqBuildPayload
    {
      public byte AptSeqType { get; set; }
      public byte Version { get; set; }
      public AptCalFullBiasLin AptFullBiasLin { get; set; }
      public AptCalAptLin AptAptBiasLin { get; set; }

      public SeqBuildAptCal()
      {
        AptFullBiasLin = new AptCalFullBiasLin();
        AptAptBiasLin = new AptCalAptLin();
      }

      /// <summary>
      /// Only the body that matches AptSeqType is written; the other object is ignored.
      /// </summary>
      public override List<byte> getData()
      {
        List<byte> l = new List<byte>();
        l.Add(AptSeqType);
        l.Add(Version);

        if (AptSeqType == 0)
        {
          l.AddRange(AptFullBiasLin.getData());
        }
        else if (AptSeqType == 1)
        {
          l.AddRange(AptAptBiasLin.getData());
        }
        else
        {
          throw new TestCommandException(TestCommandErrorCode.EscCommandBuiltIncorrectly, "APT Seq Type only supports type 0 and 1 currently");
        }

        return l;
      }

      public override int setData(List<byte> data)
      {
        int index = 0;
        AptSeqType = data[index++];
        Version = data[index++];

        // Both bodies are recreated so the one not selected is left empty and holds nothing from a
        // previous parse.
        if (AptSeqType == 0)
        {
          AptFullBiasLin = new AptCalFullBiasLin();
          AptAptBiasLin = new AptCalAptLin();
          // The body parses a copy of the bytes after the two header bytes. Its return value is
          // added, so the total is 2 plus the body length.
          index += AptFullBiasLin.setData(data.GetRange(index, data.Count - index));
        }
        else if (AptSeqType == 1)
        {
          AptFullBiasLin = new AptCalFullBiasLin();
          AptAptBiasLin = new AptCalAptLin();
          index += AptAptBiasLin.setData(data.GetRange(index, data.Count - index));
        }
        else
        {
          throw new TestCommandException(TestCommandErrorCode.EscCommandBuiltIncorrectly, "APT Seq Type only supports type 0 and 1 currently");
        }

        return index;
      }

      public override int getResponseSize()
      {
        return 0;
      }
    }

    /// <summary>
    /// Writes a 4-byte upper-bound channel, a one-byte PA state count, then each PA state block in
    /// list order.
    /// </summary>
    public class AptCalFullBiasLin
    {
      public uint UpperBoundChannel { get; set; }
      public byte NumOfPaStates { get; set; }
      public List<AptCalFullBiasLinPaState> PaStateData { get; set; }

      public AptCalFullBiasLin()
      {
        PaStateData = new List<AptCalFullBiasLinPaState>();
      }


      public List<byte> getData()
      {
        List<byte> l = new List<byte>();
        l.Add(UpperBoundChannel);
        l.Add(NumOfPaStates);
        // Every element of PaStateData is written, while setData reads exactly NumOfPaStates
        // blocks. Round-tripping therefore depends on the two counts matching.
        foreach (AptCalFullBiasLinPaState p in PaStateData)
        {
          l.AddRange(p.GetData());
        }
        return l;
      }

      public int setData(List<byte> data)
      {
        int index = 0;
        UpperBoundChannel = data.ToUInt32(index);
        index += 4;
        NumOfPaStates = data[index++];

        PaStateData.Clear();
        // Each PA state block has a variable length, so the offset advances by what each block
        // reports it consumed.
        for (int j = 0; j < NumOfPaStates; j++)
        {
          AptCalFullBiasLinPaState p = new AptCalFullBiasLinPaState();
          index += p.SetData(data.GetRange(index, data.Count - index));
          PaStateData.Add(p);

        }
        
        return index;
      }
    }

    /// <summary>
    /// Variable-length block whose size depends on NumRgiSteps, ExpPowerOption and LimitOption.
    /// </summary>
    public class AptCalFullBiasLinPaState
    {
      public byte PaState { get; set; }
      public ushort Bias { get; set; }
      public ushort Icq { get; set; }
      public byte NumRgiSteps { get; set;}
      public List<ushort> Rgis { get; set; }
      public byte ExpPowerOption { get; set; }
      public List<short> ExpPower { get; set; }
      public ushort PaGain { get; set; }
      public byte LimitOption { get; set; }
      public short MaxPowerLimit { get; set; }
      public short MinPowerLimit { get; set; }
      public short MinDeltaPowerLimit { get; set; }

      public AptCalFullBiasLinPaState()
      {
        Rgis = new List<ushort>();
        ExpPower = new List<short>();
      }

      /// <summary>
      /// With 3 RGI steps, option 1 and limit option 1, the block is 1 + 2 + 2 + 1 + 6 + 1 + 6 + 1
      /// + 6 = 26 bytes.
      /// </summary>
      public List<byte> GetData ()
      {
        List<byte> l = new List<byte>();
        l.Add(PaState);
        l.Add(Bias);
        l.Add(Icq);
        l.Add(NumRgiSteps);
        for (int i = 0; i < NumRgiSteps; i++)
        {
          l.Add((Rgis[i]));
        }

        l.Add(ExpPowerOption);
        // Option 1 writes one expected power per RGI step, option 2 writes only PaGain, and option
        // 3 writes the single value ExpPower[0]. Any other value throws.
        if (ExpPowerOption == 1)
        {
          for (int i = 0; i < NumRgiSteps; i++)
          {
            l.Add((ExpPower[i]));
          }
        }
        else if (ExpPowerOption == 2)
        {
          l.Add((PaGain));
        }
        else if (ExpPowerOption == 3)
        {
          l.Add(ExpPower[0]);
        }
        else
        {
          throw new TestCommandException(TestCommandErrorCode.EscCommandBuiltIncorrectly, "The only supported values for ExpPowerOption are 1 or 2");
        }


        // Any LimitOption other than 1 writes only the option byte and no limits.
        l.Add(LimitOption);
        if (LimitOption == 1)
        {
          l.Add(MaxPowerLimit);
          l.Add(MinPowerLimit);
          l.Add(MinDeltaPowerLimit);
        }
        return l;
      }

      /// <summary>
      /// Mirrors GetData, so an unsupported ExpPowerOption throws here as well, after the RGI list
      /// has been read.
      /// </summary>
      public int SetData(List<byte> data)
      {
        int index = 0;
        PaState = data[index++];
        Bias = data.ToUInt16(index);
        index += 2;
        Icq = data.ToUInt16(index);
        index += 2;
        NumRgiSteps = data[index++];
        Rgis.Clear();
        for (int j = 0; j < NumRgiSteps; j++)
        {
          Rgis.Add(data.ToUInt16(index));
          index += 2;

        }
        ExpPowerOption = data[index++];
        // ExpPower is cleared before every option. Under option 2 it stays empty, and PaGain keeps
        // its earlier value under options 1 and 3.
        ExpPower.Clear();

        if (ExpPowerOption == 1)
        {
          for (int j = 0; j < NumRgiSteps; j++)
          {
            ExpPower.Add(data.ToInt16(index));
            index += 2;
          }
        }
        else if (ExpPowerOption == 2)
        {
          PaGain = data.ToUInt16(index);
          index += 2;
        }
        else if (ExpPowerOption == 3)
        {
          ExpPower.Add(data.ToInt16(index));
          index += 2;
        }
        else
        {
          throw new TestCommandException(TestCommandErrorCode.EscCommandBuiltIncorrectly, "The only supported values for ExpPowerOption are 1 or 2");
        }

        LimitOption = data[index++];
        // When LimitOption is not 1, the three limit properties keep their earlier values.
        if (LimitOption == 1)
        {
          MaxPowerLimit = data.ToInt16(index);
          index += 2;
          MinPowerLimit = data.ToInt16(index);
          index += 2;
          MinDeltaPowerLimit = data.ToInt16(index);
          index += 2;
        }

        return index;
      }

    }

    /// <summary>
    /// Header of PA states and per-state entry counts, followed by parallel power, bias and ICQ
    /// arrays whose length is the sum of those counts.
    /// </summary>
    public class AptCalAptLin
    {
      public byte NumPaStates { get; set; }
      public List<byte> PaStates { get; set; }
      public List<byte> NumEntriesPerPaState { get; set; }
      public List<short> AptPwr { get; set; }
      public List<ushort> AptBias { get; set; }
      public List<ushort> AptIcq { get; set; }
      public byte GainDeltaOption { get; set; }
      public List<short> GainDelta { get; set; }

      public AptCalAptLin()
      {
        PaStates = new List<byte>();
        NumEntriesPerPaState = new List<byte>();
        AptPwr = new List<short>();
        AptBias = new List<ushort>();
        AptIcq = new List<ushort>();
        GainDelta = new List<short>();
      }

      public List<byte> getData()
      {
        List<byte> l = new List<byte>();
        l.Add(NumPaStates);
        for (int t = 0; t < NumPaStates; t++)
        {
          l.Add(PaStates[t]);
        }
        for (int i = 0; i < NumPaStates; i++)
        {
          l.Add(NumEntriesPerPaState[i]);
        }
        // The byte counts are widened to int before summing, since the total can pass 255. For
        // example, counts {200, 100} give 300 entries. With counts {4, 3}, each of the three
        // arrays holds 7 values, or 14 bytes.
        int totalNumEntries = NumEntriesPerPaState.ConvertAll(x =>(int)x).Sum();
        for (int j = 0; j < totalNumEntries; j++)
        {
          l.Add(AptPwr[j]);
        }
        for (int j = 0; j < totalNumEntries; j++)
        {
          l.Add(AptBias[j]);
        }
        for (int j = 0; j < totalNumEntries; j++)
        {
          l.Add(AptIcq[j]);
        }

        l.Add(GainDeltaOption);

        // Gain deltas are present only when the option byte is 1. In that case there is one per
        // entry, matching the other arrays.
        if (GainDeltaOption == 1)
        {
          for (int j = 0; j < totalNumEntries; j++)
          {
            l.Add(GainDelta[j]);
          }
        }
        return l;
      }

      public int setData(List<byte> data)
      {
        int index = 0;
        NumPaStates = data[index++];
        PaStates.Clear();
        for (int t = 0; t < NumPaStates; t++)
        {
          PaStates.Add(data[index++]);
        }
        NumEntriesPerPaState.Clear();
        for (int i = 0; i < NumPaStates; i++)
        {
          NumEntriesPerPaState.Add(data[index++]);
        }
        // The sum is taken over the counts just read, so the three arrays that follow each take 2
        // × total bytes.
        int totalNumEntries = NumEntriesPerPaState.ConvertAll(x => (int)x).Sum();

        AptPwr.Clear();

        for (int j = 0; j < totalNumEntries; j++)
        {
          AptPwr.Add(data.ToInt16(index));
          index += 2;
        }

        AptBias.Clear();
        for (int j = 0; j < totalNumEntries; j++)
        {
          AptBias.Add(data.ToUInt16(index));
          index += 2;
        }

        AptIcq.Clear();
        for (int j = 0; j < totalNumEntries; j++)
        {
          AptIcq.Add(data.ToUInt16(index));
          index += 2;
        }

        GainDeltaOption = data[index++];
        GainDelta.Clear();
        if (GainDeltaOption == 1)
        {
          for (int j = 0; j < totalNumEntries; j++)
          {
            GainDelta.Add(data.ToInt16(index));
            index += 2;
          }
        }

        return index;
      }
    }

    /// <summary>
    /// Count byte followed by that many typed XPT parameter payloads, each starting with its own
    /// two-byte type id.
    /// </summary>
    public class SeqBuildXptCal : SeqBuildPayload
    {
      public byte NumberOfParam { get; set; }
      public List<XptCalParamPayload> payloads = new List<XptCalParamPayload>();

      public SeqBuildXptCal() 
      {
        payloads = new List<XptCalParamPayload>();
      }

      public override List<byte> getData()
      {
        List<byte> l = new List<byte>();
        l.Add(NumberOfParam);

        // The payloads list must hold at least NumberOfParam entries. Because getData is
        // overridden, this call resolves to each payload's own getData and writes its type id
        // and body.
        for(int i = 0; i < NumberOfParam; i++)
        {
          l.AddRange(payloads[i].getData());
        }
        return l;
      }

      public override int setData(List<byte> data)
      {
        int index = 0;
        NumberOfParam = data[index++];
        payloads.Clear();
        
        for(int i = 0; i < NumberOfParam; i++)
        {
          // The type is looked up from the byte at the current offset without advancing it,
          // because the payload's own setData reads the full type id again.
          var p = XptCalParamPayload.createNew((XptCalParamPayload.TypeIds)data[index]);
          // Each payload is parsed from a copy of the remaining bytes, so the count it returns is
          // added to advance past it. Because setData is overridden, this call binds to the
          // payload's own version and consumes its type id and body.
          index += p.setData(data.GetRange(index, data.Count - index));
          payloads.Add(p);
        }

        return index;
      }

      public override int getResponseSize()
      {
        return 0;
      }
    }

    /// <summary>
    /// Base for XPT parameter payloads: it writes and reads the two-byte type id that every subtype
    /// puts before its body.
    /// </summary>
    public class XptCalParamPayload
    {
      /// <summary>
      /// Members take implicit values starting at 0 in declaration order, so DebugInfo is 0 and
      /// LimitParams is 7.
      /// </summary>
      public enum TypeIds : UInt16
      {
        DebugInfo,
        RgiDelta,
        FirstSweep,
        MLineParamsWithoutCalcPowers,
        MLineParamsWithCalcPowers,
        EtSpecific,
        FCompParams,
        LimitParams,
      }

      public TypeIds TypeId {get; set;}
      public virtual List<byte> getData()
      {
        List<byte> l = new List<byte>();
        l.Add((UInt16)TypeId);
        return l;
      }

      /// <summary>
      /// Returns 2. Subclasses continue their own parsing from that offset.
      /// </summary>
      public virtual int setData(List<byte> data)
      {
        int index = 0;
        TypeId = (TypeIds)data.ToUInt16(index);
        index += 2;
        return index;
      }

      /// <summary>
      /// Maps a type id to an empty payload of the matching subclass. FCompParams and any id
      /// without a case return null.
      /// </summary>
      public static XptCalParamPayload createNew(TypeIds typeId)
      {
        switch(typeId)
        {
          case TypeIds.DebugInfo:
            return new XptDebugInfo();
          case TypeIds.RgiDelta:
            return new XptRgiDelta();
          case TypeIds.FirstSweep:
            return new XptFirstSweep();
          case TypeIds.MLineParamsWithoutCalcPowers:
            return new XptMLineParamsWithoutCalcPowers();
          case TypeIds.MLineParamsWithCalcPowers:
            return new XptMLineParamsWithCalcPowers();
          case TypeIds.EtSpecific:
            return new XptEtSpecific();

          case TypeIds.LimitParams:
            return new XptLimit();
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// Body is two bytes after the type id, so the payload is 4 bytes in total.
    /// </summary>
    public class XptDebugInfo : XptCalParamPayload
    {
      public enum DebugStopStepTypes : byte
      {
        DoRgiDeltaMeasurementThroughToEndOfSecondSweep_0,
        DoOnlyRgiDeltaMeasurement_1,
        DoRgiDeltaAndFirstSweepPowerMeas_2,
        DoRgiDelta_FirstSweepPowerMeas_Capture_3,
        DoRgiDelta_FirstSweepPowerMeas_Capture_Processing_4,
        DoRgiDelta_FirstSweepPowerMeas_Capture_Processing_MLine_5,
        DoRgiDelta_FirstSweepPowerMeas_Capture_Processing_MLine_SecondSweepCapture_6,
        DoRgiDelta_FirstSweepPowerMeas_Capture_Processing_MLine_SecondSweepCapture_Processing_3rdSweepMeas_7,
        DoSecondSweepCapture_Processing_3rdSweepMeas_8
      }

      public DebugStopStepTypes DebugStopStep { get; set; }
      public byte DebugLog { get; set; }

      public XptDebugInfo() : base()
      {
        TypeId = TypeIds.DebugInfo;
      }

      public override List<byte> getData()
      {
        List<byte> l = base.getData();
        l.Add((byte)DebugStopStep);
        l.Add(DebugLog);
        return l;

      }

      /// <summary>
      /// The base call consumes the type id, and this method returns the full length including it.
      /// </summary>
      public override int setData(List<byte> data)
      {
        int index = base.setData(data);
        DebugStopStep = (DebugStopStepTypes)data[index++];
        DebugLog = data[index++];
        return index;

      }
    }

    public class XptRgiDelta : XptCalParamPayload
    {
      public byte RgiDeltaStart { get; set; }
      public byte RgiDeltaStop { get; set; }
      /// <summary>
      /// The step is signed, so a sweep can count down. On read, the raw byte 0xFF becomes -1
      /// through the sbyte cast.
      /// </summary>
      public sbyte RgiDeltaStep { get; set; }


      public XptRgiDelta() : base()
      {
        TypeId = TypeIds.RgiDelta;
      }

      public override List<byte> getData()
      {
        List<byte> l = base.getData();
        l.Add(RgiDeltaStart);
        l.Add(RgiDeltaStop);
        l.Add(RgiDeltaStep);
        return l;

      }

      public override int setData(List<byte> data)
      {
        int index = base.setData(data);

        RgiDeltaStart = data[index++];
        RgiDeltaStop = data[index++];
        RgiDeltaStep = (sbyte)data[index++];
        return index;
      }
    }

    public partial class XptFirstSweep : XptCalParamPayload
    {
      public byte NumCaptures { get; set; }
      public XptModes XptMode { get; set; }
      public byte PaState { get; set; }
      public ushort Icq { get; set; }
      public List<ushort> Rgi { get; set; }
      public List<ushort> Bias { get; set; }
      public List<short> ExpectedPwr { get; set; }
      
      public XptFirstSweep() : base()
      {
        TypeId = TypeIds.FirstSweep;
        Rgi = new List<ushort>();
        Bias = new List<ushort>();
        ExpectedPwr = new List<short>();
      }

      /// <summary>
      /// Writes the type id, count, mode, PA state and ICQ, then one RGI, bias and expected-power
      /// triple per capture: 7 + 6 × NumCaptures bytes, for example 19 bytes for 2 captures.
      /// </summary>
      public override List<byte> getData()
      {
        List<byte> l = base.getData();
        l.Add(NumCaptures);
        // A mode value of 0 is rejected before any mode byte is written, so the payload cannot be
        // built with it.
        if((Byte)XptMode == 0) { throw new TestCommandException(
          TestCommandErrorCode.EscCommandBuiltIncorrectly, "XPT First Sweep cannot be set to APT"); }
        l.Add((Byte)XptMode);
        l.Add(PaState);
        l.Add(Icq);
        // Rgi, Bias and ExpectedPwr are indexed in parallel, so each must hold at least
        // NumCaptures entries.
        for(int i = 0; i < NumCaptures; i++)
        {
          l.Add(Rgi[i]);
          l.Add(Bias[i]);
          l.Add(ExpectedPwr[i]);
        }
        return l;
      }
    }
  
  }

  

    #endregion SeqBuildXptCal
  }
}
