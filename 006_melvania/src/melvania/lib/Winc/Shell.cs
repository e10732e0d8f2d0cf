/*
 * Static helpers around WinForms folder, open and save dialogs. Each returns the chosen path or
 * paths, or null unless the user confirms with OK. File dialogs add an "All Files" entry after the
 * caller's filter and select the caller's first entry. They also restore the current directory
 * afterwards. When a previous file name is given and its directory exists, that directory becomes
 * the starting folder.
 */
using System;
using System.IO;

using System.Windows.Forms;

namespace melvania.lib.Winc {
public class Shell
{

    static public string ChooseDirectory(Form frm, string caption, Environment.SpecialFolder rootdir, bool newbtn)
    {
	FolderBrowserDialog dlg = new FolderBrowserDialog();
	// Browsing starts at the given special folder, and newbtn decides whether the user may create
	// folders.
	dlg.RootFolder = rootdir;
       dlg.ShowNewFolderButton = newbtn;
	DialogResult ret = dlg.ShowDialog(frm);
	if(ret != DialogResult.OK)
	    return null;
	return dlg.SelectedPath;
    }

    static public string ChooseFile(string caption, string filter, string fn)
    {
	using(OpenFileDialog dlg = new OpenFileDialog()) {
	    dlg.Title = caption;
	    // The filter must be Description|pattern pairs; "Text (*.txt)|*.txt" becomes "Text
	    // (*.txt)|*.txt|All Files (*.*)|*.*", and FilterIndex 1, being one-based, selects the text
	    // entry.
	    dlg.Filter = filter + "|All Files (*.*)|*.*";
	    dlg.FileName = fn;
	    dlg.CheckFileExists = true;
	    dlg.CheckPathExists = true;
	    dlg.FilterIndex = 1;
	    // An empty or null name leaves the starting folder unset; a directory that does not exist
	    // is ignored.
	    if(fn != null && fn != "") {
		string dir = Path.GetDirectoryName(fn);
		if(Directory.Exists(dir))
		    dlg.InitialDirectory = dir;
	    }
	    dlg.RestoreDirectory = true;
	    DialogResult ret = dlg.ShowDialog();
	    if(DialogResult.OK == ret)
		return dlg.FileName;
	    return null;
	}
    }

    static public string ChooseFile(string caption, string filter)
    {
	return ChooseFile(caption, filter, "");
    }

    static public string [] ChooseFiles(string caption, string filter)
    {
	using(OpenFileDialog dlg = new OpenFileDialog()) {
	    dlg.Title = caption;
	    dlg.Filter = filter + "|All Files (*.*)|*.*";
	    dlg.FileName = "";
	    // With multiselect on, the result holds every selected file name.
	    dlg.Multiselect = true;
	    dlg.CheckFileExists = true;
	    dlg.CheckPathExists = true;
	    dlg.FilterIndex = 1;
	    dlg.RestoreDirectory = true;
	    DialogResult ret = dlg.ShowDialog();
	    if(DialogResult.OK == ret)
		return dlg.FileNames;
	    return null;
	}
    }

    static public string ChooseFileForSave(string caption, string filter, string fn)
    {
	int idx;
	// Same dialog, with the chosen filter index discarded.
	return ChooseFileForSave(caption, filter, fn, out idx);
    }

    static public string ChooseFileForSave(string caption, string filter, string fn, out int idx)
    {
	idx = -1;
	using(SaveFileDialog dlg = new SaveFileDialog()) {
	    bool FileCheck =false;
	    if(fn != null && fn != "")
	    {
	       FileCheck =true;
	    }
	    dlg.AddExtension = true;
	    dlg.Title = caption;
	    dlg.Filter = filter + "|All Files (*.*)|*.*";
	    // Only the file name part is preselected; the directory goes to InitialDirectory below.
	    dlg.FileName =(FileCheck == true)? Path.GetFileName(fn):"";
	    dlg.CheckPathExists = true;
	    dlg.OverwritePrompt = true;
	    dlg.FilterIndex = 1;
	    dlg.RestoreDirectory = true;
	    if(FileCheck == true) {
		string dir = Path.GetDirectoryName(fn);
		if(Directory.Exists(dir))
		    dlg.InitialDirectory = dir;
	    }
	    DialogResult ret = dlg.ShowDialog();
	    if(DialogResult.OK == ret) {
				// One-based index of the filter in use when OK was pressed; with one caller pair,
				// 2 means All Files, and idx stays -1 when the user cancels.
				idx = dlg.FilterIndex;
				return dlg.FileName;
		}
	    return null;
	}
    }
}
}
