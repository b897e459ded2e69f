using System;
using System.Drawing;
using System.Windows.Forms;

namespace Majis2
{
    public class MajimeEditor2 : Form
    {
        private const string PngFilter = "PNGファイル (*.png)|*.png";

        // Lower-case first and second letters mark the chunk ancillary and private, so viewers
        // skip it; the third letter must be upper-case.
        private readonly TextBox chunkNameBox = new TextBox { Text = "maJi", Width = 60 };
        private readonly TextBox textBox = new TextBox
        {
            Multiline = true,
            AcceptsReturn = true,
            ScrollBars = ScrollBars.Vertical,
            Dock = DockStyle.Fill,
        };
        private readonly Button saveButton = new Button { Text = "保存", Enabled = false };

        // The PNG that was opened last; saving embeds the text into a copy of it.
        private string openedPath;

        public MajimeEditor2()
        {
            Text = "MajimeEditor2";
            ClientSize = new Size(480, 360);

            Button openButton = new Button { Text = "開く" };
            openButton.Click += OpenButton_Click;
            saveButton.Click += SaveButton_Click;

            FlowLayoutPanel toolBar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            toolBar.Controls.Add(new Label { Text = "チャンク名", AutoSize = true, Anchor = AnchorStyles.Left });
            toolBar.Controls.Add(chunkNameBox);
            toolBar.Controls.Add(openButton);
            toolBar.Controls.Add(saveButton);

            // The docked fill is added first so that the tool bar takes the top.
            Controls.Add(textBox);
            Controls.Add(toolBar);
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = PngFilter })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                ShowErrors(() =>
                {
                    // Null, for a PNG without the chunk, leaves the box empty.
                    textBox.Text = PngChunkManager.ReadCustomText(dialog.FileName, chunkNameBox.Text);
                    openedPath = dialog.FileName;
                    saveButton.Enabled = true;
                });
            }
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = PngFilter })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                ShowErrors(() => PngChunkManager.EmbedCustomText(openedPath, dialog.FileName, chunkNameBox.Text, textBox.Text));
            }
        }

        // A failure is shown in a message box, and the window stays usable.
        private void ShowErrors(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
