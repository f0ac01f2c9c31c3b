namespace EllaTix_s_mod_manager
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO.Compression;
    using System.Windows.Forms;

    partial class Form1
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.SaveButton = new Button();
            this.CanselButton = new Button();
            this.ApplyButton = new Button();
            this.CreateButton = new Button();
            this.OpenButton = new Button();
            this.ModList = new CheckedListBox();
            this.SkinButton = new Button();
            this.RemoveSkinButton = new Button();
            this.UpdateButton = new Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // SaveButton
            // 
            this.SaveButton.Location = new Point(12, 378);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new Size(106, 23);
            this.SaveButton.TabIndex = 1;
            this.SaveButton.Text = "Спаси и сохрани";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new EventHandler(this.SaveButton_Click);
            // 
            // CanselButton
            // 
            this.CanselButton.Location = new Point(351, 378);
            this.CanselButton.Name = "CanselButton";
            this.CanselButton.Size = new Size(106, 23);
            this.CanselButton.TabIndex = 3;
            this.CanselButton.Text = "Отмена";
            this.CanselButton.UseVisualStyleBackColor = true;
            this.CanselButton.Click += new EventHandler(this.CanselButton_Click);
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new Point(124, 378);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new Size(106, 23);
            this.ApplyButton.TabIndex = 4;
            this.ApplyButton.Text = "Применить";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Click += new EventHandler(this.ApplyButton_Click);
            // 
            // CreateButton
            // 
            this.CreateButton.Location = new Point(12, 349);
            this.CreateButton.Name = "CreateButton";
            this.CreateButton.Size = new Size(106, 23);
            this.CreateButton.TabIndex = 1;
            this.CreateButton.Text = "Создать файл сборки";
            this.CreateButton.UseVisualStyleBackColor = true;
            this.CreateButton.Click += new EventHandler(this.CreateButton_Click);
            // 
            // OpenButton
            // 
            this.OpenButton.Location = new Point(124, 349);
            this.OpenButton.Name = "OpenButton";
            this.OpenButton.Size = new Size(106, 23);
            this.OpenButton.TabIndex = 0;
            this.OpenButton.Text = "Открыть файл сборки";
            this.OpenButton.UseVisualStyleBackColor = true;
            this.OpenButton.Click += new EventHandler(this.OpenButton_Click);
            // 
            // ModList
            // 
            this.ModList.CheckOnClick = true;
            this.ModList.Location = new Point(12, 12);
            this.ModList.Name = "ModList";
            this.ModList.Size = new Size(445, 334);
            this.ModList.TabIndex = 0;
            this.ModList.ItemCheck += new ItemCheckEventHandler(this.ModList_ItemCheck);
            // 
            // SkinButton
            // 
            this.SkinButton.Location = new Point(239, 349);
            this.SkinButton.Name = "SkinButton";
            this.SkinButton.Size = new Size(106, 23);
            this.SkinButton.TabIndex = 5;
            this.SkinButton.Text = "Установить скин";
            this.SkinButton.UseVisualStyleBackColor = true;
            this.SkinButton.Click += new EventHandler(this.SkinButton_Click);
            // 
            // RemoveSkinButton
            // 
            this.RemoveSkinButton.Location = new Point(351, 349);
            this.RemoveSkinButton.Name = "RemoveSkinButton";
            this.RemoveSkinButton.Size = new Size(106, 23);
            this.RemoveSkinButton.TabIndex = 6;
            this.RemoveSkinButton.Text = "Удалить скин";
            this.RemoveSkinButton.UseVisualStyleBackColor = true;
            this.RemoveSkinButton.Click += new EventHandler(this.RemoveSkinButton_Click);
            // 
            // UpdateButton
            // 
            this.UpdateButton.Location = new Point(239, 378);
            this.UpdateButton.Name = "UpdateButton";
            this.UpdateButton.Size = new Size(106, 23);
            this.UpdateButton.TabIndex = 7;
            this.UpdateButton.Text = "Обновить";
            this.UpdateButton.UseVisualStyleBackColor = true;
            this.UpdateButton.Click += new EventHandler(this.UpdateButton_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 419);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(445, 23);
            this.progressBar1.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 404);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Проверка";
            this.label1.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(469, 413);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.UpdateButton);
            this.Controls.Add(this.RemoveSkinButton);
            this.Controls.Add(this.SkinButton);
            this.Controls.Add(this.ModList);
            this.Controls.Add(this.CreateButton);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.OpenButton);
            this.Controls.Add(this.CanselButton);
            this.Controls.Add(this.SaveButton);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "EllaTix's mod manager";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button SaveButton;
        private Button CanselButton;
        private Button ApplyButton;
        private CheckedListBox ModList;
        private Button CreateButton;
        private Button OpenButton;
        private Button SkinButton;
        private Button RemoveSkinButton;
        private Button UpdateButton;
        private ProgressBar progressBar1;
        private Label label1;
    }
}
