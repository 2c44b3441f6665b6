/*
 * Provides image, icon, colour and Windows Forms control helpers by passing each call's member
 * name and arguments to the inherited Invoke and casting the returned object. The constructor sets
 * the assembly and type names and marks the target static. Property accessors use the C# names,
 * such as get_MotoColor and set_MotoColor. Overloads such as ResizeImage and TextInvoke share one
 * member name and differ only in their arguments, so only the argument list can tell the target
 * which overload to run.
 */
using System;
using IMoto;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TorneTo {
    public class GraphicsWrapper : Wrapper, IGraphics {
        string TAG => GetType().FullName;

        public GraphicsWrapper() {
            DefaultAssemblyName = "motoutil";
            WrappedTypeName = "Graphics";
            IsStatic = true;
        }

        public Icon MotoIcon => (Icon)Invoke("get_MotoIcon");

        public Image MotoLogo => (Image)Invoke("get_MotoLogo");

        public MotoColor MotoColor {
            get { return (MotoColor)Invoke("get_MotoColor"); }
            set { Invoke("set_MotoColor", value); }
        }

        public Image FindResourceImage(ResourceImageType type, string name) {
            return (Image)Invoke("FindResourceImage", type, name);
        }

        public Image ScreenShot() {
            return (Image)Invoke("ScreenShot");
        }

        public Image Barcode(string serialNumber) {
            return (Image)Invoke("Barcode", serialNumber);
        }

        /// <summary>
        /// This overload sends the PictureBox and an aspect flag, while the one below sends an
        /// explicit Size; both use the member name ResizeImage.
        /// </summary>
        public Image ResizeImage(Image image, PictureBox box, bool maintainAspectRatio) {
            return (Image)Invoke("ResizeImage", image, box, maintainAspectRatio);
        }

        public Image ResizeImage(Image image, Size newSize) {
            return (Image)Invoke("ResizeImage", image, newSize);
        }

        public Image JoinImages(List<Image> images) {
            return (Image)Invoke("JoinImages", images);
        }

        public void CloneControl(Control baseControl, Control newControl) {
            Invoke("CloneControl", baseControl, newControl);
        }

        public void TextInvoke(System.Windows.Forms.Control control, string text) {
            Invoke("TextInvoke", control, text);
        }

        public void TextInvoke(Control control, string text, bool addHover) {
            Invoke("TextInvoke", control, text, addHover);
        }

        /// <summary>
        /// The returned object is cast to ProcessUpdate, so a reply of another reference type
        /// throws InvalidCastException here.
        /// </summary>
        public ProcessUpdate TextSetter(System.Windows.Forms.Control control) {
            return (ProcessUpdate)Invoke("TextSetter", control);
        }

        public void ControlInvoke(Control control, Action method) {
            Invoke("ControlInvoke", control, method);
        }
    }
}
