/*
 * Copies every file from the Config folder beside the executable into a Config folder under the
 * user's local application data, then exits. The form never appears: reading CreateParams hides
 * it, so its Load handler does all the work. The handler enumerates the source files and hands
 * each one to MoveXMLFile. A failure in any copy reaches the handler's catch, which logs the error
 * and ends the application.
 */
using System;using System.IO;using BusinessLogic;using System.Windows.Forms;
namespace UnInstallMoveXML{
public class MoveXML: System.Windows.Forms.Form{
public BusinessLogic.ErrorLogLogic objErrorLog=new BusinessLogic.ErrorLogLogic();
public string PageName="MoveXML.cs";
/// <summary>
/// Supplies the computer and user IDs that are attached to logged errors.
/// </summary>
BusinessLogic.ConfigurationClass objConf=new BusinessLogic.ConfigurationClass();
protected override void Dispose (bool disposing)
{
if (disposing && (components!= null))
{
components.Dispose ();
}
base.Dispose (disposing);
}
private System.ComponentModel.IContainer components=null;
private void InitializeComponent ()
{
this.SuspendLayout ();
this.AutoScaleDimensions=new System.Drawing.SizeF (6F, 13F);
this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize=new System.Drawing.Size (284, 262);
this.Name="MoveXML";
this.Text="MoveXML";
this.Load+=new System.EventHandler (this.MoveXML_Load);
this.ResumeLayout (false);
}
public MoveXML()
{
InitializeComponent ();
}
private void MoveXML_Load (System.Object sender, System.EventArgs e)
{
try
				{
					// Builds the source folder from the executable's directory, with a trailing
					// separator.
					String strConfigPath = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName + "\\Config\\";
					// The "*.*" pattern matches files of any extension, and subfolders are not
					// searched.
					foreach (String strXMLFiles in Directory.EnumerateFiles(strConfigPath, "*.*", SearchOption.TopDirectoryOnly))
					{
						MoveXMLFile(strXMLFiles);
					}
					// Reached only if every file copied; on an error the exception is logged and
					// the hidden form exits there.
					Application.Exit();
				}
				catch(Exception err)
				{

					// Records the page and method names with the error message, so the log shows
					// where the copy stopped.
					objErrorLog.LogError(PageName, "MoveXML_Load", err.Message.ToString(), Convert.ToInt32(objConf.GetConfigValue(objConf.ComputerID)), Convert.ToInt32(objConf.GetConfigValue(objConf.UserID)));
					Application.Exit();
				}
}
/// <summary>
/// Copies one file by reading it wholly into memory and writing it under the same name.
/// </summary>
private void MoveXMLFile (string strXMLFile)
{
try
				{
					string strSourcePath = strXMLFile.ToString();
					string strDestinationPath;
					string strDestinationFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\EltaTo\\Config";
					strDestinationPath = strDestinationFolder + "\\" + new FileInfo(strXMLFile).Name.ToString();

					// A source file removed after enumeration is skipped without error.
					if(File.Exists(strSourcePath))
					{
						if(!Directory.Exists(strDestinationFolder))
							Directory.CreateDirectory(strDestinationFolder);
						byte[] buffer1;
                        using (FileStream Fs = new FileStream(strSourcePath, FileMode.Open, FileAccess.Read))
						{
							// A file larger than Int32.MaxValue bytes makes Convert.ToInt32 throw
							// OverflowException.
							int iFsLength = Convert.ToInt32(Fs.Length);
							buffer1=new byte[iFsLength];
							Fs.Read(buffer1, 0, iFsLength);
							Fs.Close();
						}
						// Deleted only once the source is read, so a failed read keeps the existing copy;
						// an existing copy is always replaced.
						if(File.Exists(strDestinationPath))
							File.Delete(strDestinationPath);
                        using (FileStream fs = new FileStream(strDestinationPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
						{
                            fs.Write(buffer1, 0, buffer1.Length);
                            fs.Flush();
                            fs.Close();
						}
					}
				}
				catch(Exception err)
				{
                    // Passes the failure up to MoveXML_Load's catch.
                    throw err;
				}
}
protected override CreateParams CreateParams
{
get
{
// Forces the form hidden each time Windows Forms builds its window.
Visible=false;
return base.CreateParams;
}
}
}
}
