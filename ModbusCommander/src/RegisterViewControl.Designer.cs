namespace ModbusCommander
{
    partial class RegisterViewControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuItems = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.registerAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editRegisterAddressTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.registerLengthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.registerFunctionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.coilToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.discreteInputToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.holdingRegisterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inputRegisterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.expressionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuItems
            // 
            this.menuItems.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.registerAddressToolStripMenuItem,
            this.registerLengthToolStripMenuItem,
            this.registerFunctionToolStripMenuItem,
            this.expressionToolStripMenuItem});
            this.menuItems.Name = "contextMenuStrip1";
            this.menuItems.Size = new System.Drawing.Size(193, 106);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(189, 6);
            // 
            // registerAddressToolStripMenuItem
            // 
            this.registerAddressToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editRegisterAddressTextBox});
            this.registerAddressToolStripMenuItem.Name = "registerAddressToolStripMenuItem";
            this.registerAddressToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.registerAddressToolStripMenuItem.Text = "Register Address";
            // 
            // editRegisterAddressTextBox
            // 
            this.editRegisterAddressTextBox.Name = "editRegisterAddressTextBox";
            this.editRegisterAddressTextBox.Size = new System.Drawing.Size(100, 27);
            // 
            // registerLengthToolStripMenuItem
            // 
            this.registerLengthToolStripMenuItem.Name = "registerLengthToolStripMenuItem";
            this.registerLengthToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.registerLengthToolStripMenuItem.Text = "Register Length";
            // 
            // registerFunctionToolStripMenuItem
            // 
            this.registerFunctionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.coilToolStripMenuItem,
            this.discreteInputToolStripMenuItem,
            this.holdingRegisterToolStripMenuItem,
            this.inputRegisterToolStripMenuItem});
            this.registerFunctionToolStripMenuItem.Name = "registerFunctionToolStripMenuItem";
            this.registerFunctionToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.registerFunctionToolStripMenuItem.Text = "Register Function";
            // 
            // coilToolStripMenuItem
            // 
            this.coilToolStripMenuItem.CheckOnClick = true;
            this.coilToolStripMenuItem.Name = "coilToolStripMenuItem";
            this.coilToolStripMenuItem.Size = new System.Drawing.Size(190, 24);
            this.coilToolStripMenuItem.Tag = "1";
            this.coilToolStripMenuItem.Text = "Coil";
            // 
            // discreteInputToolStripMenuItem
            // 
            this.discreteInputToolStripMenuItem.CheckOnClick = true;
            this.discreteInputToolStripMenuItem.Name = "discreteInputToolStripMenuItem";
            this.discreteInputToolStripMenuItem.Size = new System.Drawing.Size(190, 24);
            this.discreteInputToolStripMenuItem.Tag = "2";
            this.discreteInputToolStripMenuItem.Text = "Discrete Input";
            // 
            // holdingRegisterToolStripMenuItem
            // 
            this.holdingRegisterToolStripMenuItem.CheckOnClick = true;
            this.holdingRegisterToolStripMenuItem.Name = "holdingRegisterToolStripMenuItem";
            this.holdingRegisterToolStripMenuItem.Size = new System.Drawing.Size(190, 24);
            this.holdingRegisterToolStripMenuItem.Tag = "3";
            this.holdingRegisterToolStripMenuItem.Text = "Holding Register";
            // 
            // inputRegisterToolStripMenuItem
            // 
            this.inputRegisterToolStripMenuItem.CheckOnClick = true;
            this.inputRegisterToolStripMenuItem.Name = "inputRegisterToolStripMenuItem";
            this.inputRegisterToolStripMenuItem.Size = new System.Drawing.Size(190, 24);
            this.inputRegisterToolStripMenuItem.Tag = "4";
            this.inputRegisterToolStripMenuItem.Text = "Input Register";
            // 
            // expressionToolStripMenuItem
            // 
            this.expressionToolStripMenuItem.Name = "expressionToolStripMenuItem";
            this.expressionToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.expressionToolStripMenuItem.Text = "Expression";
            // 
            // RegisterViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RegisterViewControl";
            this.menuItems.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip menuItems;
        private System.Windows.Forms.ToolStripMenuItem registerAddressToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox editRegisterAddressTextBox;
        private System.Windows.Forms.ToolStripMenuItem registerLengthToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem expressionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem registerFunctionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem coilToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem discreteInputToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem holdingRegisterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem inputRegisterToolStripMenuItem;
    }
}
