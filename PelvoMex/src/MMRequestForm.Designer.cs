using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System;

namespace PelvoMex {
    partial class MMRequestForm {
        private System.ComponentModel.IContainer components = null;
        private ListView mProcessListView;
        private Button mCloseButton;
        private ColumnHeader mIndex;
        private ColumnHeader mSerialNumber;
        private ColumnHeader mStatus;
        private ColumnHeader mStartTime;
        private ColumnHeader mEndTime;
        private ColumnHeader mErrorMsg;
        private ColumnHeader mDevice;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MMRequestForm));
            this.mProcessListView = new System.Windows.Forms.ListView();
            this.mIndex = new System.Windows.Forms.ColumnHeader();
            this.mSerialNumber = new System.Windows.Forms.ColumnHeader();
            this.mDevice = new System.Windows.Forms.ColumnHeader();
            this.mStatus = new System.Windows.Forms.ColumnHeader();
            this.mStartTime = new System.Windows.Forms.ColumnHeader();
            this.mEndTime = new System.Windows.Forms.ColumnHeader();
            this.mErrorMsg = new System.Windows.Forms.ColumnHeader();
            this.mCloseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // mProcessListView
            //
            this.mProcessListView.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom | 
            AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.mProcessListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mIndex,
            this.mSerialNumber,
            this.mDevice,
            this.mStatus,
            this.mStartTime,
            this.mEndTime,
            this.mErrorMsg});
            this.mProcessListView.FullRowSelect = true;
            this.mProcessListView.HideSelection = false;
            this.mProcessListView.LabelWrap = false;
            this.mProcessListView.Location = new System.Drawing.Point(4, 12);
            this.mProcessListView.MultiSelect = false;
            this.mProcessListView.Name = "mProcessListView";
            this.mProcessListView.Size = new System.Drawing.Size(824, 337);
            this.mProcessListView.TabIndex = 0;
            this.mProcessListView.UseCompatibleStateImageBehavior = false;
            this.mProcessListView.View = System.Windows.Forms.View.Details;
            //
            // mIndex
            //
            this.mIndex.Text = "Index";
            this.mIndex.Width = 46;
            //
            // mSerialNumber
            //
            this.mSerialNumber.Text = "Serial Number";
            this.mSerialNumber.Width = 107;
            //
            // mDevice
            //
            this.mDevice.Text = "Device";
            this.mDevice.Width = 46;
            //
            // mStatus
            //
            this.mStatus.Text = "Status";
            this.mStatus.Width = 80;
            //
            // mStartTime
            //
            this.mStartTime.Text = "Start Time";
            this.mStartTime.Width = 144;
            //
            // mEndTime
            //
            this.mEndTime.Text = "End Time";
            this.mEndTime.Width = 144;
            //
            // mErrorMsg
            //
            this.mErrorMsg.Text = "Error Message";
            this.mErrorMsg.Width = 250;
            //
            // mCloseButton
            //
            this.mCloseButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom 
            | AnchorStyles.Right)));
            this.mCloseButton.Location = new System.Drawing.Point(753, 358);
            this.mCloseButton.Name = "mCloseButton";
            this.mCloseButton.Size = new System.Drawing.Size(75, 23);
            this.mCloseButton.TabIndex = 1;
            this.mCloseButton.Text = "Close";
            this.mCloseButton.UseVisualStyleBackColor = true;
            this.mCloseButton.Click += new System.EventHandler(this.OnCloseButtonClick);
            //
            // MMRequestForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(834, 393);
            this.Controls.Add(this.mCloseButton);
            this.Controls.Add(this.mProcessListView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MMRequestForm";
            this.Text = "MMRequest Processes";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnFormClosed);
            this.ResumeLayout(false);
        }
    }
}
