/*
 * Hosts a WPF editor that opens a texture from a Tekken 7 .uasset file, shows it, lets the user
 * import a replacement image or export the current one, and writes a rebuilt .uasset. A load goes
 * through InitializeWorkspace, which parses the file, checks the version and pixel format, and
 * then calls UpdateUI to decode the first mipmap through OutputImage. Imports replace LoadedImage
 * but keep LoadedTextureFormat from the load, so SaveTexture re-encodes every mipmap in the
 * original format and patches sizes and lengths in the copied header. The workspace flags are
 * shared state: InitializeWorkspace and CloseWorkspace reset them, and import and save update
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;
using UETK7;
using UETK7.Data;
using UETK7.UnrealEngine;
using UETK7.UnrealEngine.Runtime.Core;
using DirectXTexNet;
using Tekken7TextureEditor.DirectX;
using Tekken7TextureEditor.DirectX.Util;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls;

namespace Tekken7TextureEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so it is shared by every window; it is filled by InitializeSettings and read by
        /// ApplySettings.
        /// </summary>
        public static Settings AppSettings { get; private set; }
        public UTexture2D LoadedUassetTexture { get; private set; }
        /// <summary>
        /// The image currently shown and saved; each import replaces it through OutputImage.
        /// </summary>
        public DirectXImage LoadedImage { get; private set; }
        /// <summary>
        /// Set only when a texture is displayed as a load (not as an import), so it keeps the
        /// uasset's own format after a different-format import, and SaveTexture encodes to it.
        /// </summary>
        public DXGI_FORMAT LoadedTextureFormat { get; private set; }
        public string FilePath { get; private set; }
        public bool UnsavedChanges { get; private set; }
        /// <summary>
        /// False until the first successful Save As, so the first plain Save of a workspace always
        /// goes through the save dialog.
        /// </summary>
        public bool DidSaveAlready { get; private set; }
        /// <summary>
        /// Set once the user accepts a size change on import, so later imports of another size are
        /// not asked about again until a new workspace is loaded.
        /// </summary>
        public bool TextureResized { get; private set; }
        /// <summary>
        /// Set once the user accepts a format conversion on import, which suppresses the same
        /// prompt for later imports in this workspace.
        /// </summary>
        public bool DifferentFormatImported { get; private set; }
        public bool WorkspaceLoaded { get; private set; }
        /// <summary>
        /// A new upper-case GUID per window, shown in the title to tell instances apart.
        /// </summary>
        public string UID { get; private set; }

        /// <summary>
        /// Only these pixel formats pass the check in InitializeWorkspace; UpdateUI maps exactly
        /// these four to DXGI formats for display.
        /// </summary>
        EPixelFormat[] SupportedFormats = new EPixelFormat[4]
        {
            EPixelFormat.PF_DXT1,
            EPixelFormat.PF_DXT5,
            EPixelFormat.PF_B8G8R8A8,
            EPixelFormat.PF_BC5
        };

        public MainWindow()
        {
            // Runs the generated XAML setup; the rest of the startup waits for Window_Loaded, when
            // the named controls are ready.
            InitializeComponent();
        }

        private void Initialize()
        {
            // These context values are set before TKContext.Initialize so that the call can use
            // them.
            TKContext.APPLICATION_AUTHOR = "Alex Example";
            TKContext.APPLICATION_NAME = "Tekken 7 Texture Editor";
            TKContext.Initialize();

            UID = Guid.NewGuid().ToString().ToUpper();
            // Enables the DragEnter and Drop handlers that open uassets or import images.
            AllowDrop = true;
            // Everything that shows a texture stays hidden until UpdateUI shows it after a
            // successful load.
            TransparentTileCanvas.Visibility = Visibility.Hidden;
            TextureCanvas.Visibility = Visibility.Hidden;
            PFText.Visibility = Visibility.Hidden;
            ResolutionText.Visibility = Visibility.Hidden;
            FilenameText.Visibility = Visibility.Hidden;
            SeperatorImage.Visibility = Visibility.Hidden;
            TextureZoomSlider.Visibility = Visibility.Hidden;
            TextureZoomText.Visibility = Visibility.Hidden;
            UpdateTitle("");
            InitializeSettings();
        }

        /// <summary>
        /// On first run (no settings file) the defaults are written to disk, so later runs take the
        /// Load branch; either way ApplySettings then applies the result.
        /// </summary>
        private void InitializeSettings()
        {
            AppSettings = new Settings();
            if (Settings.Exists())
            {
                AppSettings = Settings.Load();
            }
            else
            {
                AppSettings.EnableFullLogging = false;
                AppSettings.TextureEditorStyle = 1;
                AppSettings.Save();
            }

            ApplySettings();
        }

        private void ApplySettings()
        {
            // Application settings
            TKContext.DebugLogging = AppSettings.EnableFullLogging;

            // The stored integer is turned into a theme by App, and the theme's colours are pushed
            // onto the panels.
            ApplyStyleTheme(App.GetStyleThemeFromInteger(AppSettings.TextureEditorStyle));
        }

        #region Workspace Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        /// <summary>
        /// Parameterless variant used by the button and Ctrl+O; cancelling the dialog does nothing.
        /// </summary>
        private void OpenFile()
        {
            OpenFileDialog cd = new OpenFileDialog();
            cd.Filter = "Unreal Engine 4 Asset (*.uasset) |*.uasset";
            if (cd.ShowDialog() == true)
            {
                OpenFile(cd.FileName);
            }
        }
        /// <summary>
        /// Also called directly by a drop of a .uasset; with unsaved edits only a Yes answer
        /// continues, and No or Cancel keep the current workspace.
        /// </summary>
        private void OpenFile(string filePath)
        {
            if (UnsavedChanges)
            {
                var mBoxR = System.Windows.MessageBox.Show("You have unsaved changes, are you sure you want open a different file?", "Important Notice", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No);
                if (mBoxR == MessageBoxResult.No || mBoxR == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // loads the texture, if there's no texture, the form doesn't open
            InitializeWorkspace(filePath);
        }

        /// <summary>
        /// Hands the loaded asset, the current image and the original format to the export dialog;
        /// the result is only logged.
        /// </summary>
        private void ExportTexture()
        {
            if (!WorkspaceLoaded)
                return;

            var exportTexture = new ExportFileWindow(LoadedUassetTexture, LoadedImage, LoadedTextureFormat);
            if (exportTexture.ShowDialog() == true)
                TKContext.DebugLog("INFO", "DIALOG RESULT", "OK", ConsoleColor.White);
        }

        /// <summary>
        /// Dialog variant for the button and Ctrl+I; it does nothing while no uasset is loaded.
        /// </summary>
        private void ImportTexture()
        {
            if (!WorkspaceLoaded)
                return;

            OpenFileDialog cd = new OpenFileDialog();
            cd.Filter = "Supported image files(*.dds, *.jpg, *.jpeg, *.png, *.bmp) | *.dds; *.jpg; *.jpeg; *.png; *.bmp";
            if (cd.ShowDialog() == true)
            {
                ImportTexture(cd.FileName);
            }
        }
        /// <summary>
        /// Reads a DDS or a common bitmap, then runs three confirmations in order: very large size,
        /// size different from the texture, and format different from the displayed image. Any No
        /// returns before LoadedImage changes. On success the image is displayed without changing
        /// LoadedTextureFormat, and the title gets an asterisk.
        /// </summary>
        private void ImportTexture(string imagePath)
        {
            if (!WorkspaceLoaded)
                return;

            DirectXImage image;

            try
            {
                var fileBytes = File.ReadAllBytes(imagePath);
                // DDS files are decoded as DDS and everything else as a bitmap; any read or decode
                // failure lands in the catch below.
                image = DirectXImage.IsFileDDS(imagePath)
                ? DirectXImage.GetDirectXImageFromDDS(fileBytes)
                : DirectXImage.GetDirectXImageFromBitmap(fileBytes);
            }
            catch
            {
                System.Windows.MessageBox.Show("Could not import file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Only a warning: either side over 4096 asks for confirmation, e.g. 8192x4096 prompts
            // while 4096x4096 does not.
            if (image.Width > 4096 || image.Height > 4096)
            {
                var msgboxResult = System.Windows.MessageBox.Show($"You are trying to import a large image that is {image.Width}x{image.Height} into the texture file. If you have insufficient amount of memory then your computer MIGHT FREEZE when you will try to save the texture.\r\nDo you want to continue?", "ATTENTION", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                if (msgboxResult == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Compared with the uasset's stored size, not the last imported image, and only until
            // the user has accepted one resize.
            if ((image.Width != LoadedUassetTexture.Width || image.Height != LoadedUassetTexture.Height) && !TextureResized)
            {
                switch (LoadedUassetTexture.PixelFormat)
                {
                    // B8G8R8A8 textures refuse any size change outright, with no prompt, and the
                    // import stops.
                    case EPixelFormat.PF_B8G8R8A8:
                        System.Windows.MessageBox.Show("Resizing B8G8R8A8 formats is not supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                }

                var msgboxResult = System.Windows.MessageBox.Show($"You are trying to import a {image.Width}x{image.Height} image to a {LoadedUassetTexture.Width}x{LoadedUassetTexture.Height} texture. Saving the texture will resize it to {image.Width}x{image.Height}.\r\nDo you want to continue?", "Important Notice", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No);
                if (msgboxResult == MessageBoxResult.No)
                {
                    return;
                }
                else
                {
                    TextureResized = true;
                }
            }

            // Compares with the format of the image on screen, which after a prior import is the
            // imported image's format.
            if (image.TexMetadata.Format != LoadedImage.TexMetadata.Format
                && !DifferentFormatImported)
            {
                var msgboxResult = System.Windows.MessageBox.Show($"You are trying to import a file with a different image format, the texture must be converted before it can be imported.\r\nConverting the texture from one format to another may result in loss of color and quality and may look different in-game. You should always import with the same format if you plan on publishing a mod.\r\nWould you like the continue? The conversion process will not affect the file you are trying to import.", "Important Notice", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (msgboxResult == MessageBoxResult.No)
                {
                    return;
                }

                // True keeps LoadedTextureFormat at the original, so the conversion happens on
                // save and the source file is left as is.
                OutputImage(image, true);
                UpdateTitle($"{LoadedUassetTexture.UassetFile.Filename}.uasset * (IMPORTED)");
                UnsavedChanges = true;
                DifferentFormatImported = true;
            }
            else
            {
                OutputImage(image, true);
                UpdateTitle($"{LoadedUassetTexture.UassetFile.Filename}.uasset *");
                UnsavedChanges = true;
            }
        }

        /// <summary>
        /// Resets every workspace flag and returns the window to its no-file layout, with only Open
        /// and Settings visible; LoadedUassetTexture and LoadedImage are not cleared here.
        /// </summary>
        private void CloseWorkspace()
        {
            FilePath = string.Empty;
            UnsavedChanges = false;
            DidSaveAlready = false;
            WorkspaceLoaded = false;
            TextureResized = false;
            DifferentFormatImported = false;
            OpenFileButton.Visibility = Visibility.Visible;
            SaveFileButton.Visibility = Visibility.Collapsed;
            SaveAsFileButton.Visibility = Visibility.Collapsed;
            ImportTextureButton.Visibility = Visibility.Collapsed;
            ExportTextureButton.Visibility = Visibility.Collapsed;
            SettingsButton.Visibility = Visibility.Visible;
            TransparentTileCanvas.Visibility = Visibility.Collapsed;
            TextureCanvas.Visibility = Visibility.Collapsed;
            PFText.Visibility = Visibility.Hidden;
            ResolutionText.Visibility = Visibility.Hidden;
            FilenameText.Visibility = Visibility.Hidden;
            SeperatorImage.Visibility = Visibility.Hidden;
            TextureZoomSlider.Visibility = Visibility.Hidden;
            TextureZoomText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Converts the image to a GDI bitmap and then to a WPF BitmapSource used as the canvas
        /// background, and sizes both canvases to it. A failure here closes the workspace and
        /// reports an unsupported format.
        /// </summary>
        private void OutputImage(DirectXImage image, bool importTexture = false)
        {
            LoadedImage = image;
            var bitmap = LoadedImage.GetBitmap(WICCodecs.BMP);
            var hBitmap = IntPtr.Zero;
            try
            {
                // GetHbitmap creates a GDI object that WPF does not own; the finally block frees
                // it with DeleteObject and disposes the bitmap whether display worked or not.
                hBitmap = bitmap.GetHbitmap();
                var bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions()
                    );
                TextureCanvas.Background = new ImageBrush(bitmapSource);
                if (!importTexture)
                    LoadedTextureFormat = image.TexMetadata.Format;

                // The canvases take the image's own size, which is the 100% zoom size that
                // CalculateZoom later scales.
                TextureCanvas.Width = bitmapSource.Width;
                TextureCanvas.Height = bitmapSource.Height;

                TransparentTileCanvas.Width = TextureCanvas.Width;
                TransparentTileCanvas.Height = TextureCanvas.Height;
            }
            catch (Exception e)
            {
                TKContext.LogException(e.ToString());
                CloseWorkspace();
                System.Windows.MessageBox.Show("The texture editor couldn't display the texture because the pixel format is not supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                DeleteObject(hBitmap);
                bitmap.Dispose();
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Parses the file, rejects invalid or arcade-version assets, extracts the texture and
        /// checks its format; only then are the flags reset and the UI built. The early returns
        /// before the texture is extracted leave any open workspace as it was.
        /// </summary>
        private void InitializeWorkspace(string uassetFileName)
        {
            //read uasset
            UassetFile uasset;
            try
            {
                uasset = new UassetFile(uassetFileName);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("The uasset file provided is not a valid Tekken 7 uasset file.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                TKContext.LogError(e.ToString());
                return;
            }

            if (!uasset.IsValid)
            {
                System.Windows.MessageBox.Show("Could not open file because it's not a valid uasset file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            // Only the two arcade versions are rejected here; any other version goes on to texture
            // extraction.
            switch (uasset.UE4Version)
            {
                case UE4Version.Tekken70:
                    System.Windows.MessageBox.Show("Tekken 7.0 arcade uasset files are not supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                case UE4Version.Tekken71:
                    System.Windows.MessageBox.Show("Tekken 7: FR arcade uasset files are not supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
            }

            LoadedUassetTexture = UTexture2D.GetTextureFromUAsset(uasset);

            if (LoadedUassetTexture is null)
            {
                System.Windows.MessageBox.Show("No texture was found.");
                CloseWorkspace();
                return;
            }

            // An unsupported format closes the workspace, though LoadedUassetTexture has already
            // been replaced by this asset.
            if (!SupportedFormats.Contains(LoadedUassetTexture.PixelFormat))
            {
                System.Windows.MessageBox.Show($"{LoadedUassetTexture.PixelFormat} textures aren't supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                CloseWorkspace();
            }
            else
            {
                FilePath = uassetFileName;
                UnsavedChanges = false;
                DidSaveAlready = false;
                WorkspaceLoaded = true;
                TextureResized = false;
                DifferentFormatImported = false;
                // Resetting the slider fires ValueChanged, which resizes the canvases if an image
                // is loaded.
                TextureZoomSlider.Value = 100;

                if (WorkspaceLoaded)
                    UpdateTitle($"{LoadedUassetTexture.UassetFile.Filename}.uasset");

                UpdateUI();
            }
        }

        /// <summary>
        /// Returns the base size followed by one entry per estimated mip level, so an estimate of n
        /// gives n+1 entries. Each side is halved only while it is above 4, e.g. 1024x256 gives
        /// 512x128, 256x64, 128x32, 64x16, 32x8, 16x4, 8x4, 4x4, and 4x4 again for any further
        /// levels.
        /// </summary>
        public int[][] GetMipMapResolutons(int width, int height)
        {
            var list = new List<int[]>();

            var mipmapCount = DDSGeneral.EstimateNumMipMaps(width, height);
            var mipMapWidth = width;
            var mipMapHeight = height;
            list.Add(new int[2] { mipMapWidth, mipMapHeight });
            for (int i = 0; i < mipmapCount; i++)
            {
                if (mipMapWidth > 4)
                    mipMapWidth /= 2;
                if (mipMapHeight > 4)
                    mipMapHeight /= 2;
                list.Add(new int[2] { mipMapWidth, mipMapHeight });
            }

            return list.ToArray();
        }

        /// <summary>
        /// Saves the current texture in the Unreal Asset file format to the specified path.
        /// </summary>
        /// <param name="filePath">The path where the file will be saved at.</param>
        /// <param name="image">The DirectXImage.</param>
        private bool SaveTexture(string filePath, DirectXImage image)
        {
            TKContext.LogInner("INFO", "Starting uasset texture reconstruction...", ConsoleColor.White);
            try
            {
                var fileData = new List<byte>();
                var newTextureData = new List<byte>();

                // One level is written when the original asset had a single mipmap or a width that
                // is not a power of two; otherwise every size from GetMipMapResolutons is written.
                bool injectMipmap = LoadedUassetTexture.MipMapCount == 1 || !DDSGeneral.IsPowerOfTwo(LoadedUassetTexture.Width);

                // Sizes come from the image being saved, so an accepted resize changes every
                // level.
                var resolutions = GetMipMapResolutons(image.Width, image.Height);
                int mipmapCount = resolutions.Length;
                if (injectMipmap)
                    mipmapCount = 1;

                int mipmapOffset = 0;
                // Locate gives the positions of the marker bytes in the original file; the first
                // one marks where the mipmap data starts, and the mipmap count sits in the 4 bytes
                // before it.
                int[] mipmapLocate = LoadedUassetTexture.UassetFile.FileData.Locate(BitConverter.GetBytes(UTexture2D.MIPMAP_MARKER));
                mipmapOffset = mipmapLocate[0] - 4;
                // Each level is re-encoded from LoadedImage in the original format and written as
                // the marker, the size twice, the absolute offset of its pixel data, a further
                // value, the pixels and then width and height.
                for (int i = 0; i < mipmapCount; i++)
                {
                    FTexture2DMipMap mipmap = default;
                    mipmap.Width = resolutions[i][0];
                    mipmap.Height = resolutions[i][1];

                    TKContext.LogInner("INFO", $"Generating mipmap size {mipmap.Width}x{mipmap.Height}", ConsoleColor.White);

                    // GetDDS returns a whole DDS file at the requested size; its first 128 bytes
                    // (the DDS magic and header) are not pixel data.
                    var resizedImage = LoadedImage.GetDDS(LoadedTextureFormat, mipmap.Width, mipmap.Height);
                    int resizedImageByteCount = resizedImage.Length;

                    // The stored size counts pixel bytes only, e.g. a 65664-byte DDS gives 65536.
                    mipmap.UncompressedSize = resizedImageByteCount - 128;
                    // Tracks where this level's pixel data will sit in the new file. With the
                    // first marker at 1000, the offset starts at 996 and the first level records
                    // 1024; after 65536 pixel bytes it moves to 66564 and the second level records
                    // 66592.
                    mipmapOffset += 28;
                    mipmap.TextureUassetOffset = mipmapOffset;

                    byte[] rawTextureFile = resizedImage.GetByteRange(128, resizedImageByteCount);
                    mipmapOffset = mipmapOffset + rawTextureFile.Length + 4;

                    newTextureData.AddRange(BitConverter.GetBytes(UTexture2D.MIPMAP_MARKER));
                    newTextureData.AddRange(BitConverter.GetBytes(mipmap.UncompressedSize));
                    newTextureData.AddRange(BitConverter.GetBytes(mipmap.UncompressedSize));
                    newTextureData.AddRange(BitConverter.GetBytes(mipmap.TextureUassetOffset));
                    newTextureData.AddRange(BitConverter.GetBytes(mipmap.UnknownValue)); //this should be 0
                    newTextureData.AddRange(rawTextureFile); //actual image texture
                    newTextureData.AddRange(BitConverter.GetBytes(mipmap.Width));
                    newTextureData.AddRange(BitConverter.GetBytes(mipmap.Height));
                }

                //init the first bytes of the uasset
                fileData.AddRange(LoadedUassetTexture.UassetFile.FileData.GetBytesFromByteArray(0, (mipmapLocate[0] - 4)));

                //we write how many mipmaps we have
                fileData.AddRange(BitConverter.GetBytes(mipmapCount));

                //write the meta data for the mipmaps
                fileData.AddRange(newTextureData);
                // The last 12 bytes of the original file are copied unchanged after the new mipmap
                // data.
                fileData.AddRange(LoadedUassetTexture.UassetFile.FileData.GetBytesFromByteArray(LoadedUassetTexture.UassetFile.FileData.Length - 12, 12)); //this should always stay at the end

                byte[] fileAsArray = fileData.ToArray();

                // The new total length minus 4 is written little-endian into bytes 165 to 168 of
                // the output.
                byte[] newAssetDataLength = BitConverter.GetBytes(fileAsArray.Length - 4);
                fileAsArray[165] = newAssetDataLength[0];
                fileAsArray[166] = newAssetDataLength[1];
                fileAsArray[167] = newAssetDataLength[2];
                fileAsArray[168] = newAssetDataLength[3];

                byte[] newTextureWidth = BitConverter.GetBytes(resolutions[0][0]);
                byte[] newTextureHeight = BitConverter.GetBytes(resolutions[0][1]);
                // The pixel format name is found as ASCII in the original bytes, and its second
                // match is the anchor; the new base width and height are written at fixed
                // distances before it. This only holds while the bytes before the mipmap data keep
                // their original positions, which the header copy above ensures.
                int[] pixelFormatPos = LoadedUassetTexture.UassetFile.FileData.Locate(Encoding.ASCII.GetBytes(LoadedUassetTexture.PixelFormat.ToString()));
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_HEIGHT] = newTextureHeight[0];
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_HEIGHT + 1] = newTextureHeight[1];
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_HEIGHT + 2] = newTextureHeight[2];
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_HEIGHT + 3] = newTextureHeight[3];
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_WIDTH] = newTextureWidth[0];
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_WIDTH + 1] = newTextureWidth[1];
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_WIDTH + 2] = newTextureWidth[2];
                fileAsArray[pixelFormatPos[1] - UTexture2D.UASSET_RELATIVE_PF_WIDTH + 3] = newTextureWidth[3];

                //write new texture length value to export table(exp_loc - exp_ds)
                var newuLength = BitConverter.GetBytes((mipmapLocate[0] - LoadedUassetTexture.UassetFile.ExportsTable[0].dataLocation) + newTextureData.Count + 8);
                fileAsArray[LoadedUassetTexture.UassetFile.ExportsTable[0].LengthOffset] = newuLength[0];
                fileAsArray[LoadedUassetTexture.UassetFile.ExportsTable[0].LengthOffset + 1] = newuLength[1];
                fileAsArray[LoadedUassetTexture.UassetFile.ExportsTable[0].LengthOffset + 2] = newuLength[2];
                fileAsArray[LoadedUassetTexture.UassetFile.ExportsTable[0].LengthOffset + 3] = newuLength[3];

                //Done, write the file
                File.WriteAllBytes(filePath, fileAsArray);
                return true;
            }
            catch (IOException ioEx)
            {
                // File errors show their own message; any other failure shows a general message.
                // Both return false, so callers leave UnsavedChanges set.
                System.Windows.MessageBox.Show(ioEx.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                TKContext.LogException(ioEx.ToString());
                return false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("An error ocurred while trying to save the texture, check the console for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                TKContext.LogException(ex.ToString());
                return false;
            }
        }

        #endregion

        #region Visibility

        /// <summary>
        /// Shows the info texts and all buttons, then rebuilds a DDS in memory from the uasset's
        /// first mipmap so OutputImage can decode and display it.
        /// </summary>
        private void UpdateUI()
        {
            if (!WorkspaceLoaded)
                return;

            // Drops the three-character prefix of the enum name, so PF_DXT1 is shown as DXT1.
            PFText.Text = "Pixel Format: " + LoadedUassetTexture.PixelFormat.ToString().Substring(3, LoadedUassetTexture.PixelFormat.ToString().Length - 3);
            ResolutionText.Text = $"Original Resolution: {LoadedUassetTexture.Width}x{LoadedUassetTexture.Height}";
            FilenameText.Text = LoadedUassetTexture.UassetFile.Filename ?? "";

            // Buttons
            OpenFileButton.Visibility = Visibility.Visible;
            SaveFileButton.Visibility = Visibility.Visible;
            SaveAsFileButton.Visibility = Visibility.Visible;
            ImportTextureButton.Visibility = Visibility.Visible;
            ExportTextureButton.Visibility = Visibility.Visible;
            SettingsButton.Visibility = Visibility.Visible;

            // Rest
            TransparentTileCanvas.Visibility = Visibility.Visible;
            TextureCanvas.Visibility = Visibility.Visible;
            PFText.Visibility = Visibility.Visible;
            ResolutionText.Visibility = Visibility.Visible;
            FilenameText.Visibility = Visibility.Visible;
            SeperatorImage.Visibility = Visibility.Visible;
            TextureZoomText.Visibility = Visibility.Visible;
            TextureZoomSlider.Visibility = Visibility.Visible;

            List<byte> bytes = new List<byte>();
            var format = DirectXTexUtility.DXGIFormat.UNKNOWN;
            // The four SupportedFormats map to their DXGI equivalents, with DXT1 as BC1 and DXT5
            // as BC3; any other format leaves UNKNOWN.
            switch (LoadedUassetTexture.PixelFormat)
            {
                case EPixelFormat.PF_DXT1:
                    format = DirectXTexUtility.DXGIFormat.BC1UNORM;
                    break;
                case EPixelFormat.PF_DXT5:
                    format = DirectXTexUtility.DXGIFormat.BC3UNORM;
                    break;
                case EPixelFormat.PF_B8G8R8A8:
                    format = DirectXTexUtility.DXGIFormat.B8G8R8A8UNORM;
                    break;
                case EPixelFormat.PF_BC5:
                    format = DirectXTexUtility.DXGIFormat.BC5UNORM;
                    break;
            }
            // The header is built from the uasset's stored width, height and format, since the
            // first mipmap holds only raw pixel bytes.
            var txMetadata = DirectXTexUtility.GenerateMataData(LoadedUassetTexture.Width, LoadedUassetTexture.Height, 0, format, false);
            var ddsFlags = DirectXTexUtility.DDSFlags.NONE;
            DirectXTexUtility.GenerateDDSHeader(txMetadata, ddsFlags, out DirectXTexUtility.DDSHeader header, out DirectXTexUtility.DX10Header dxHeader);
            bytes.AddRange(DirectXTexUtility.EncodeDDSHeader(header, dxHeader));
            bytes.AddRange(LoadedUassetTexture.Mipmaps[0].Texture);
            // Called without the import flag, so LoadedTextureFormat is taken from this decoded
            // image.
            OutputImage(DirectXImage.GetDirectXImageFromDDS(bytes.ToArray()));

            //Zoom ui
            TextureZoomSlider.Value = 100;
            UpdateZoomUI();
        }

        /// <summary>
        /// The major colour fills the top panel and the status bar, the minor colour colours the
        /// info texts, and the background colour fills the second panel.
        /// </summary>
        private void ApplyStyleTheme(UETK7.Style.StyleTheme styleTheme)
        {
            SolidColorBrush SCP = new SolidColorBrush(UETK7.Style.Styling.GetMediaColor(styleTheme.MajorColor));
            SolidColorBrush SCS = new SolidColorBrush(UETK7.Style.Styling.GetMediaColor(styleTheme.MinorColor));
            SolidColorBrush SCB = new SolidColorBrush(UETK7.Style.Styling.GetMediaColor(styleTheme.BackgroundColor));
            SolidColorBrush SCF = new SolidColorBrush(UETK7.Style.Styling.GetMediaColor(styleTheme.ForegroundColor));

            SP1.Background = SCP;
            PFText.Foreground = SCS;
            ResolutionText.Foreground = SCS;
            FilenameText.Foreground = SCS;
            SP2.Background = SCB;
            StatusGrid.Background = SCP;
        }

        #endregion

        #region Saving
        /// <summary>
        /// Saves the texture in the current loaded uasset file
        /// </summary>
        private void SaveFile()
        {
            // The first save in a workspace opens the Save As dialog, which writes the file
            // itself; after that, saves overwrite FilePath without asking.
            if (!WorkspaceLoaded)
                return;

            if (!DidSaveAlready)
            {
                string saveAsPath = SaveAsDialog();
                if (!string.IsNullOrEmpty(saveAsPath))
                {
                    FilePath = saveAsPath;
                }
            }
            else
            {
                // Only a successful write clears UnsavedChanges; on failure SaveTexture has
                // already shown the error.
                if (SaveTexture(FilePath, LoadedImage))
                {
                    System.Windows.MessageBox.Show("File was saved at " + FilePath, "File saved", MessageBoxButton.OK, MessageBoxImage.Information);
                    UnsavedChanges = false;
                }
            }
        }

        /// <summary>
        /// Asks the user a new path where the current edited file will be saved.
        /// </summary>
        private void SaveAsFile()
        {
            if (!WorkspaceLoaded)
                return;

            // FilePath changes only when the dialog both chose a path and saved to it.
            string saveAsPath = SaveAsDialog();
            if (!string.IsNullOrEmpty(saveAsPath))
                FilePath = saveAsPath;
        }

        /// <summary>
        /// Suggests the current file name, warns when the chosen name differs from the asset's name
        /// (ignoring case), and saves. It returns the saved path, or an empty string when the
        /// dialog is cancelled or the save fails.
        /// </summary>
        private string SaveAsDialog()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Unreal Engine 4 Asset (*.uasset) |*.uasset";
            sfd.FileName = $"{Path.GetFileNameWithoutExtension(FilePath)}.uasset";
            if (sfd.ShowDialog() == true)
            {
                if (Path.GetFileNameWithoutExtension(sfd.FileName)
                    .ToLower() != LoadedUassetTexture.UassetFile
                    .Filename.ToLower())
                {
                    System.Windows.MessageBox.Show("You are saving a .uasset file with a different name than the original, keep in mind that you must use uassetrenamer so the game can properly load the file in.", "Important notice", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (SaveTexture(sfd.FileName, LoadedImage))
                {
                    System.Windows.MessageBox.Show("File was saved at " + sfd.FileName, "File saved", MessageBoxButton.OK, MessageBoxImage.Information);
                    UnsavedChanges = false;
                    // Marks the workspace as saved once, so later plain saves go straight to this
                    // path.
                    DidSaveAlready = true;
                    UpdateTitle($"{Path.GetFileNameWithoutExtension(sfd.FileName)}.uasset");

                    return sfd.FileName;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
                return string.Empty;
        }

        #endregion

        #region Others

        private void UpdateTitle(string title)
        {
            // The GUID keeps titles distinct between windows; the caller adds the file name and
            // any asterisk.
            Title = "Tekken 7 Texture Editor - " + title + " (" + UID + ")";
        }

        /// <summary>
        /// The reset button is shown only while the zoom is not 100%.
        /// </summary>
        private void UpdateZoomUI()
        {
            TextureZoomText.Text = $"{TextureZoomSlider.Value}%";
            if (TextureZoomSlider.Value != 100)
            {
                ResetZoomButton.Visibility = Visibility.Visible;
            }
            else
                ResetZoomButton.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Scales the loaded image's size by the slider percentage and truncates, e.g. 150% of
        /// 1024x512 gives 1536x768.
        /// </summary>
        private int[] CalculateZoom(UTexture2D uTexture2D)
        {
            int[] zoomedSize = new int[2];
            float multiplier = (float)TextureZoomSlider.Value / 100f;

            zoomedSize[0] = (int)(LoadedImage.Width * multiplier);
            zoomedSize[1] = (int)(LoadedImage.Height * multiplier);
            return zoomedSize;
        }

        /// <summary>
        /// The window-level wheel changes zoom only while Control alone is held; the slider change
        /// then resizes the canvases through ValueChanged.
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;

            if (e.Delta > 0)
                TextureZoomSlider.Value += TextureZoomSlider.TickFrequency;
            else if (e.Delta < 0)
                TextureZoomSlider.Value -= TextureZoomSlider.TickFrequency;

            UpdateZoomUI();
        }

        /// <summary>
        /// Over the slider the wheel steps by one tick without needing Control.
        /// </summary>
        private void TextureZoomSlider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                TextureZoomSlider.Value += TextureZoomSlider.TickFrequency;
            if (e.Delta < 0)
                TextureZoomSlider.Value -= TextureZoomSlider.TickFrequency;
        }

        /// <summary>
        /// Ignored before any image is loaded, which also covers the Value = 100 set during the
        /// first load.
        /// </summary>
        private void TextureZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LoadedImage is null)
                return;

            var zoomedSize = CalculateZoom(LoadedUassetTexture);
            TextureCanvas.Width = zoomedSize[0];
            TextureCanvas.Height = zoomedSize[1];

            TransparentTileCanvas.Width = zoomedSize[0];
            TransparentTileCanvas.Height = zoomedSize[1];

            UpdateZoomUI();
        }

        private void ResetZoomButton_Click(object sender, RoutedEventArgs e)
        {
            TextureZoomSlider.Value = 100;
        }

        /// <summary>
        /// Settings are reapplied only when the dialog reports success.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var s = new SettingsWindow();
            if (s.ShowDialog() == true)
            {
                ApplySettings();
            }
        }

        #endregion

        #region Controls

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Shift+S is checked first and returns, because the Control test below also
            // matches it and would otherwise run a plain Save.
            if((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                if(e.Key == Key.S)
                {
                    SaveAsFile();
                    return;
                }
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.O:
                        OpenFile();
                        break;
                    case Key.S:
                        SaveFile();
                        break;
                    case Key.I:
                        ImportTexture();
                        break;
                    case Key.E:
                        ExportTexture();
                        break;
                }
            }
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFile();
        }

        private void ExportTextureButton_Click(object sender, RoutedEventArgs e)
        {
            ExportTexture();
        }

        private void ImportTextureButton_Click(object sender, RoutedEventArgs e)
        {
            ImportTexture();
        }

        private void SaveFileButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFile();
        }

        private void SaveAsFileButton_Click(object sender, RoutedEventArgs e)
        {
            SaveAsFile();
        }

        /// <summary>
        /// With unsaved changes, only Yes lets the window close; No or Cancel set e.Cancel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (UnsavedChanges)
            {
                var mBoxR = System.Windows.MessageBox.Show("You have unsaved changes, are you sure you want to exit?", "Important notice", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (mBoxR == MessageBoxResult.No || mBoxR == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops show the copy cursor; other data leaves the default effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        /// <summary>
        /// Only the first dropped file is used: a .uasset opens a workspace, a supported image is
        /// imported (which needs a workspace), and any other extension is ignored.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (fileNames == null || fileNames.Length < 1)
                return;

            var firstFile = fileNames[0];
            switch (Path.GetExtension(firstFile).ToLower())
            {
                case ".uasset":
                    OpenFile(firstFile);
                    break;
                case ".dds":
                    ImportTexture(firstFile);
                    break;
                case ".png":
                    ImportTexture(firstFile);
                    break;
                case ".jpg":
                    ImportTexture(firstFile);
                    break;
                case ".jpeg":
                    ImportTexture(firstFile);
                    break;
                case ".bmp":
                    ImportTexture(firstFile);
                    break;
            }
        }
        #endregion
    }
}
