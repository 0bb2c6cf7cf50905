using System.Windows;

namespace Cometan2
{
    partial class cAxVLC
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(cAxVLC));
            this.axVLC2 = new AxAXVLC.AxVLCPlugin2();
            ((System.ComponentModel.ISupportInitialize)(this.axVLC2)).BeginInit();
            this.SuspendLayout();
            // 
            // axVLC2
            // 
            this.axVLC2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axVLC2.Enabled = true;
            this.axVLC2.Location = new System.Drawing.Point(0, 0);
            this.axVLC2.Name = "axVLC2";
            this.axVLC2.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axVLC2.OcxState")));
            this.axVLC2.Size = new System.Drawing.Size(150, 150);
            this.axVLC2.TabIndex = 0;

            // 
            // cAxVLC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.axVLC2);
            this.Name = "cAxVLC";
            ((System.ComponentModel.ISupportInitialize)(this.axVLC2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        public AxAXVLC.AxVLCPlugin2 axVLC2;
    }
}
