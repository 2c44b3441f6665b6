/*
 * Implements the equipment-proxy lifecycle calls explicitly for the PortAudio test set. The two
 * activation calls do nothing, while dropping the connection, resetting and powering down each
 * shut the PortAudio library down with Pa_Terminate; all five return Status.NotDefined.
 */
using Pritatro.DraleBex.Instruments.AudioTestSet;
using PortAudioSharp;

namespace Pritatro.NexTestEquipment.AudioTestSet.PortAudioInterface
{
    public partial class PortAudioAudioTestSet : AudioTestSetImplementationBase, IAudioTestSet, IAudioSignalAnalyzer, IAudioSignalGenerator, NexTestEquipmentProxy.INexTestEquipmentProxy2
    {        
        #region INexTestEquipmentProxy2 Methods
        NexTestEquipmentProxy.Status NexTestEquipmentProxy.INexTestEquipmentProxy2.PreActivationInit(
        NexTestEquipmentProxy.GENDEVPROXY proxy, NexTestEquipmentProxy.IEquipment equipment, NexTestEquipmentProxy.IEquipment controller)
        {
            return NexTestEquipmentProxy.Status.NotDefined;
        }

        NexTestEquipmentProxy.Status NexTestEquipmentProxy.INexTestEquipmentProxy2.PostActivationInit(NexTestEquipmentProxy.IEquipment equipment, NexTestEquipmentProxy.IEquipment controller)
        {
            return NexTestEquipmentProxy.Status.NotDefined;
        }

        NexTestEquipmentProxy.Status NexTestEquipmentProxy.INexTestEquipmentProxy2.DropConnection(NexTestEquipmentProxy.IEquipment equipment, NexTestEquipmentProxy.IEquipment controller)
        {
            // Pa_Terminate releases PortAudio's resources and closes any streams still open, so
            // the stream handles held elsewhere in the class can no longer be used. PortAudio must
            // be initialized again through the public PreActivationInit before any stream is
            // reopened.
            PortAudio.Pa_Terminate();
            return NexTestEquipmentProxy.Status.NotDefined;
        }

        NexTestEquipmentProxy.Status NexTestEquipmentProxy.INexTestEquipmentProxy2.Reset(NexTestEquipmentProxy.IEquipment equipment, NexTestEquipmentProxy.IEquipment controller)
        {
            PortAudio.Pa_Terminate();
            return NexTestEquipmentProxy.Status.NotDefined;
        }

        NexTestEquipmentProxy.Status NexTestEquipmentProxy.INexTestEquipmentProxy2.PowerDown(NexTestEquipmentProxy.IEquipment equipment, NexTestEquipmentProxy.IEquipment controller)
        {
            PortAudio.Pa_Terminate();
            return NexTestEquipmentProxy.Status.NotDefined;
        }
        #endregion

    }
}
