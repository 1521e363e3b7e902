/*
 * Shows the desktop open-file dialog filtered to one file type, and returns the chosen file or
 * null when nothing was chosen. It works only under a classic desktop lifetime, where it finds the
 * main window's top level and uses that window's storage provider.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;

using Avalonia.Platform.Storage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorbeTix.Helpers
{
    public class FileHelpers
    {
         public async static Task<IReadOnlyList<IStorageFile>?> SelectFile(string title,string name, string[] patterns,string[] mimeTypes)
        {
            // Other lifetimes, such as single-view ones, skip the dialog and return null.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
                if (topLevel == null)
                {
                    return null;
                }
                var storageProvider = topLevel.StorageProvider;
                IReadOnlyList<IStorageFile> file;
                file = await storageProvider.OpenFilePickerAsync(
                    new FilePickerOpenOptions
                    {
                        Title = title,
                        AllowMultiple = false,
                        FileTypeFilter = new[]
                        {
                            new FilePickerFileType(name)
                            {
                                Patterns = patterns,
                                MimeTypes = mimeTypes
                            }
                        }
                    });

                // A cancelled dialog gives an empty list, which is turned into null so callers
                // only need to test for null.
                if (file.Count > 0)
                {
                    return file;
                }
            }
            return null;
        }
    }
}
