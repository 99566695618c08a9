using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using DirectXTexNet;
using UETK7;
using UETK7.UnrealEngine;
using Tekken7TextureEditor.DirectX;

namespace Tekken7TextureEditor
{
    public partial class ExportFileWindow : Window
    {
        // In the order of FormatComboBox's items.
        static readonly string[] Extensions = { "dds", "png", "bmp", "jpg" };
        static readonly WICCodecs[] Codecs = { 0, WICCodecs.PNG, WICCodecs.BMP, WICCodecs.JPEG };
        static readonly ImageFormat[] ImageFormats = { null, ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Jpeg };

        readonly UTexture2D texture;
        readonly DirectXImage image;
        readonly DXGI_FORMAT format;

        public ExportFileWindow(UTexture2D texture, DirectXImage image, DXGI_FORMAT format)
        {
            InitializeComponent();
            this.texture = texture;
            this.image = image;
            this.format = format;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            int choice = FormatComboBox.SelectedIndex;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = $"{Extensions[choice].ToUpper()} file (*.{Extensions[choice]})|*.{Extensions[choice]}";
            sfd.FileName = $"{texture.UassetFile.Filename}.{Extensions[choice]}";
            if (sfd.ShowDialog() != true)
                return;

            try
            {
                // DDS keeps the texture's own format; the others are decompressed.
                if (choice == 0)
                    File.WriteAllBytes(sfd.FileName, image.GetDDS(format, image.Width, image.Height));
                else
                    image.GetBitmap(Codecs[choice]).Save(sfd.FileName, ImageFormats[choice]);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("An error ocurred while trying to export the texture, check the console for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                TKContext.LogException(ex.ToString());
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
