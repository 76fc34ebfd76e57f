/*
 * Windows Forms host window for pen sketching: a NetworkTimedInkPicture canvas fills the form
 * under a toolbar of pen and highlighter color buttons and draw/erase toggles, with File, Edit and
 * Help menus. Each new sketch builds a DataSaver with fresh GUID identifiers and a StrokeCatalog
 * over it, then attaches the catalog to the canvas. A 500 ms timer asks the catalog to update the
 * canvas and repaints when it reports a change. Public methods forward incoming strokes, points
 * and erasures straight to the canvas. Saving waits until the canvas's deleteOldInk returns true,
 * then writes XML through the DataSaver or GIF through the canvas; closing and clearing first
 * offer to save when the DataSaver reports modifications.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using Microsoft.Ink;
using GALROREN.Ink;


/* 
 * program SketchML
 * 
 * Host machine for Tablet PC
 */

namespace GALROREN.SketchXML
{
	/// <summary>
	/// Summary description for Sketch.
	/// </summary>
	public class Sketch : System.Windows.Forms.Form
	{
		/// <summary>
		/// Title shown for a sketch with no file; saveFile replaces it with "SketchML - " plus the
		/// file name.
		/// </summary>
		private const string m_defaultTitle = "SketchML";
		
		/// <summary>
		/// Null until initializeNewSketch runs and replaced on every clear; updateTimer_Tick does
		/// nothing while it is null.
		/// </summary>
		private StrokeCatalog m_strokeCatalog = null;

		/// <summary>
		/// Recreated with each new sketch, so its modified state starts over. saveModifications
		/// uses isModified to decide whether to prompt.
		/// </summary>
		private DataSaver m_dataSaver = null;
		/// <summary>
		/// Null means no file name has been chosen, so Save opens the dialog instead of writing. It
		/// is set in the FileOk handler before the save is attempted, so it keeps the chosen name
		/// even if that save fails.
		/// </summary>
		private string m_filename = null;

		/// <summary>
		/// Sketch metadata shown in the properties dialog; changes are copied to the DataSaver.
		/// </summary>
		private string m_username;
		private string m_sketchId;
		private string m_units;
		private string m_domain;
		/// <summary>
		/// The study name reaches the DataSaver only while this is true.
		/// </summary>
		private bool m_hasUserStudy;
		private string m_userStudyName;

		private NetworkTimedInkPicture timedInkPicture;
		private System.Windows.Forms.Button penColor1;
		private System.Windows.Forms.ImageList penColorImages;
		private System.Windows.Forms.ImageList highlighterColorImages;
		private System.Windows.Forms.GroupBox penColorBox;
		private System.Windows.Forms.Button penColor2;
		private System.Windows.Forms.Button penColor3;
		private System.Windows.Forms.Button penColor4;
		private System.Windows.Forms.Button penColor5;
		private System.Windows.Forms.Button EraseButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button highlighterButton1;
		private System.Windows.Forms.Button highlighterButton2;
		private System.Windows.Forms.Button highlighterButton3;
		private System.Windows.Forms.GroupBox highlighterColorBox;
		private System.Windows.Forms.Button highlighterButton4;
		private System.Windows.Forms.Button highlighterButton5;
		private System.Windows.Forms.Timer updateTimer;
		private System.Windows.Forms.GroupBox penControlBox;
		private System.Windows.Forms.Button DrawButton;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem saveMenuItem;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem sketchPropertiesMenuItem;
		private System.Windows.Forms.MenuItem clearSketchMenuItem;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.MenuItem saveAsMenuItem;
		private System.Windows.Forms.MenuItem helpMenu;
		private System.Windows.Forms.MenuItem aboutMenuItem;

		/// <summary>
		/// The one selected color button, pen or highlighter. A black background marks it and the
		/// others are LightGray.
		/// </summary>
		private System.Windows.Forms.Button m_currentColorButton = null;

		private System.ComponentModel.IContainer components;
		public Sketch()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must follow InitializeComponent, because it reads the canvas resolution and recolors
			// the toolbar buttons.
			initializeNewSketch();
		}

		/// <summary>
		/// Load an existing (presumably blank) sketch
		/// </summary>
		private void initializeNewSketch()
		{
			// New GUIDs on every clear, so a cleared sketch never reuses the previous sketch's
			// identifiers.
			m_username = Guid.NewGuid().ToString();
			m_sketchId = Guid.NewGuid().ToString();
			m_units = "himetric";
			m_domain = "";
			m_hasUserStudy = false;
			m_userStudyName = "";

			this.Text = m_defaultTitle;
			m_filename = null;

			// The canvas resolution is stored by the DataSaver alongside the units.
			float xRes = timedInkPicture.getXResolution();
			float yRes = timedInkPicture.getYResolution();
			
			m_dataSaver = new DataSaver(m_username, m_sketchId, m_units, xRes, yRes);
			m_strokeCatalog = new StrokeCatalog(m_dataSaver);

			// The canvas must get the new catalog, or it would keep reporting to the discarded
			// one.
			timedInkPicture.setStrokeCatalog(m_strokeCatalog);

			// Clears the old ink, repaints, and turns collection on, since the designer leaves
			// InkEnabled false.
			timedInkPicture.ResetInk();
			timedInkPicture.Invalidate();
			timedInkPicture.InkEnabled = true;

			// Every new sketch starts with the black pen in draw mode.
			resetTools();
		}

		/// <summary>
		/// A new point was received from the client; time to draw it
		/// This method is required by the protocol.
		/// </summary>
		/// <param name="strokeId">The id of the given stroke (it's already known)</param>
		/// <param name="pointId">The id of this point</param>
		/// <param name="sp"></param>
		public void newStrokePoint(string strokeId, string pointId, Ink.SketchPoint sp)
		{
			timedInkPicture.newStrokePointReceived(strokeId, pointId, sp);
		}

		/// <summary>
		/// A new stroke was received from the client; time to draw it.
		/// This method is required by the protocol.
		/// </summary>
		/// <param name="type">Pen or Highlighter</param>
		/// <param name="id">Stroke Id</param>
		/// <param name="c">Stroke Color</param>
		/// <param name="width">Stroke Width</param>
		/// <param name="height">Stroke Height</param>
		/// <param name="penTip">Shape of the Virtual Pen</param>
		/// <param name="raster">Add stroke or Remove stroke</param>
		/// <param name="strokePointIds">list of stroke point ids included in this stroke</param>
	    public void newStroke(string type, string id, System.Drawing.Color c, float width, float height, string penTip, string raster, ArrayList strokePointIds)
		{
			// All parameters pass through unchanged; the canvas decides how to add or remove the
			// stroke.
			timedInkPicture.newStrokeReceived(type, id, c, width, height, penTip, raster, strokePointIds);
		}

		public void eraseStroke(string strokeId)
		{
			timedInkPicture.eraseStroke(strokeId);
		}

		public void disconnect()
		{
			// Close goes through OnClosing, which may show the save prompt.
			Close();
			Application.Exit();
		}

		/// <summary>
		/// Save the drawing to XML.
		/// </summary>
		private void SaveDrawingToXML(string filename)
		{
			// block until all ink has been deleted (take a nap between checks)
			while(!timedInkPicture.deleteOldInk())
			{
				// The polling runs on the calling thread, so the window does not repaint until
				// deleteOldInk reports true.
				System.Threading.Thread.Sleep(50);
			}

			// Returns no status, so saveFile treats every XML save as successful.
			m_dataSaver.saveXmlDoc(filename);
		}

		/// <summary>
		/// Save the drawing to a gif file.
		/// </summary>
		/// <param name="filename"></param>
		private bool SaveDrawingToGif(string filename)
		{
			bool saved = false;

			FileStream fs = null;

			// block until all ink has been deleted (take a nap between checks)
			while(!timedInkPicture.deleteOldInk())
			{
				System.Threading.Thread.Sleep(50);
			}

			try
			{
				// FileMode.Create overwrites any existing file with the same name.
				fs = new FileStream(filename, FileMode.Create);

				// An empty canvas leaves a zero-byte file, and it still counts as saved.
				if(timedInkPicture.IsInkEmpty())
				{
					saved = true;
				}
				else if(timedInkPicture.WriteInk(fs, PersistenceFormat.Gif))
				{
					saved = true;
				}
			}
			catch(IOException)
			{
				// Error writing to file, saved is already false
			}
			finally
			{
				// Closed in finally so the handle is released even after an IOException.
				if (fs != null)
					fs.Close();
			}

			// notify the data saver that we've saved the modifications.
			if (saved)
				m_dataSaver.saved();

			// DataSaver.saved is called only on success, so a failed GIF write keeps the sketch
			// marked modified.
			return saved;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Sketch));
			this.timedInkPicture = new NetworkTimedInkPicture();
			this.EraseButton = new System.Windows.Forms.Button();
			this.penColorBox = new System.Windows.Forms.GroupBox();
			this.penColor1 = new System.Windows.Forms.Button();
			this.penColorImages = new System.Windows.Forms.ImageList(this.components);
			this.penColor2 = new System.Windows.Forms.Button();
			this.penColor3 = new System.Windows.Forms.Button();
			this.penColor4 = new System.Windows.Forms.Button();
			this.penColor5 = new System.Windows.Forms.Button();
			this.highlighterColorImages = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.highlighterColorBox = new System.Windows.Forms.GroupBox();
			this.highlighterButton1 = new System.Windows.Forms.Button();
			this.highlighterButton2 = new System.Windows.Forms.Button();
			this.highlighterButton3 = new System.Windows.Forms.Button();
			this.highlighterButton4 = new System.Windows.Forms.Button();
			this.highlighterButton5 = new System.Windows.Forms.Button();
			this.penControlBox = new System.Windows.Forms.GroupBox();
			this.DrawButton = new System.Windows.Forms.Button();
			this.updateTimer = new System.Windows.Forms.Timer(this.components);
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.saveMenuItem = new System.Windows.Forms.MenuItem();
			this.saveAsMenuItem = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.sketchPropertiesMenuItem = new System.Windows.Forms.MenuItem();
			this.clearSketchMenuItem = new System.Windows.Forms.MenuItem();
			this.helpMenu = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.penColorBox.SuspendLayout();
			this.panel1.SuspendLayout();
			this.highlighterColorBox.SuspendLayout();
			this.penControlBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// timedInkPicture
			// 
			this.timedInkPicture.AllowErase = false;
			this.timedInkPicture.AutoRedraw = false;
			this.timedInkPicture.BackColor = System.Drawing.Color.White;
			this.timedInkPicture.Dock = System.Windows.Forms.DockStyle.Fill;
			this.timedInkPicture.EraserMode = Microsoft.Ink.InkOverlayEraserMode.PointErase;
			this.timedInkPicture.EraserWidth = 400;
			this.timedInkPicture.InkEnabled = false;
			this.timedInkPicture.Location = new System.Drawing.Point(0, 0);
			this.timedInkPicture.MarginX = -2147483648;
			this.timedInkPicture.MarginY = -2147483648;
			this.timedInkPicture.Name = "timedInkPicture";
			this.timedInkPicture.PixelErase = true;
			this.timedInkPicture.Size = new System.Drawing.Size(800, 494);
			this.timedInkPicture.TabIndex = 0;
			// 
			// EraseButton
			// 
			this.EraseButton.BackColor = System.Drawing.Color.LightGray;
			this.EraseButton.Image = ((System.Drawing.Image)(resources.GetObject("EraseButton.Image")));
			this.EraseButton.Location = new System.Drawing.Point(80, 16);
			this.EraseButton.Name = "EraseButton";
			this.EraseButton.Size = new System.Drawing.Size(56, 40);
			this.EraseButton.TabIndex = 5;
			this.EraseButton.Click += new System.EventHandler(this.eraseButton_Click);
			// 
			// penColorBox
			// 
			this.penColorBox.Controls.Add(this.penColor1);
			this.penColorBox.Controls.Add(this.penColor2);
			this.penColorBox.Controls.Add(this.penColor3);
			this.penColorBox.Controls.Add(this.penColor4);
			this.penColorBox.Controls.Add(this.penColor5);
			this.penColorBox.Location = new System.Drawing.Point(0, 0);
			this.penColorBox.Name = "penColorBox";
			this.penColorBox.Size = new System.Drawing.Size(248, 64);
			this.penColorBox.TabIndex = 6;
			this.penColorBox.TabStop = false;
			this.penColorBox.Text = "Pen Colors";
			// 
			// penColor1
			// 
			this.penColor1.BackColor = System.Drawing.Color.LightGray;
			this.penColor1.ImageIndex = 0;
			this.penColor1.ImageList = this.penColorImages;
			this.penColor1.Location = new System.Drawing.Point(8, 16);
			this.penColor1.Name = "penColor1";
			this.penColor1.Size = new System.Drawing.Size(40, 40);
			this.penColor1.TabIndex = 0;
			this.penColor1.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// penColorImages
			// 
			this.penColorImages.ImageSize = new System.Drawing.Size(36, 36);
			this.penColorImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("penColorImages.ImageStream")));
			this.penColorImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// penColor2
			// 
			this.penColor2.BackColor = System.Drawing.Color.LightGray;
			this.penColor2.ImageIndex = 1;
			this.penColor2.ImageList = this.penColorImages;
			this.penColor2.Location = new System.Drawing.Point(56, 16);
			this.penColor2.Name = "penColor2";
			this.penColor2.Size = new System.Drawing.Size(40, 40);
			this.penColor2.TabIndex = 1;
			this.penColor2.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// penColor3
			// 
			this.penColor3.BackColor = System.Drawing.Color.LightGray;
			this.penColor3.ImageIndex = 2;
			this.penColor3.ImageList = this.penColorImages;
			this.penColor3.Location = new System.Drawing.Point(104, 16);
			this.penColor3.Name = "penColor3";
			this.penColor3.Size = new System.Drawing.Size(40, 40);
			this.penColor3.TabIndex = 2;
			this.penColor3.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// penColor4
			// 
			this.penColor4.BackColor = System.Drawing.Color.LightGray;
			this.penColor4.ImageIndex = 3;
			this.penColor4.ImageList = this.penColorImages;
			this.penColor4.Location = new System.Drawing.Point(152, 16);
			this.penColor4.Name = "penColor4";
			this.penColor4.Size = new System.Drawing.Size(40, 40);
			this.penColor4.TabIndex = 3;
			this.penColor4.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// penColor5
			// 
			this.penColor5.BackColor = System.Drawing.Color.LightGray;
			this.penColor5.ImageIndex = 4;
			this.penColor5.ImageList = this.penColorImages;
			this.penColor5.Location = new System.Drawing.Point(200, 16);
			this.penColor5.Name = "penColor5";
			this.penColor5.Size = new System.Drawing.Size(40, 40);
			this.penColor5.TabIndex = 4;
			this.penColor5.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// highlighterColorImages
			// 
			this.highlighterColorImages.ImageSize = new System.Drawing.Size(36, 36);
			this.highlighterColorImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("highlighterColorImages.ImageStream")));
			this.highlighterColorImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panel1.Controls.Add(this.highlighterColorBox);
			this.panel1.Controls.Add(this.penControlBox);
			this.panel1.Controls.Add(this.penColorBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(800, 72);
			this.panel1.TabIndex = 2;
			// 
			// highlighterColorBox
			// 
			this.highlighterColorBox.Controls.Add(this.highlighterButton1);
			this.highlighterColorBox.Controls.Add(this.highlighterButton2);
			this.highlighterColorBox.Controls.Add(this.highlighterButton3);
			this.highlighterColorBox.Controls.Add(this.highlighterButton4);
			this.highlighterColorBox.Controls.Add(this.highlighterButton5);
			this.highlighterColorBox.Location = new System.Drawing.Point(248, 0);
			this.highlighterColorBox.Name = "highlighterColorBox";
			this.highlighterColorBox.Size = new System.Drawing.Size(248, 64);
			this.highlighterColorBox.TabIndex = 9;
			this.highlighterColorBox.TabStop = false;
			this.highlighterColorBox.Text = "Highlighter Colors";
			// 
			// highlighterButton1
			// 
			this.highlighterButton1.BackColor = System.Drawing.Color.LightGray;
			this.highlighterButton1.ImageIndex = 0;
			this.highlighterButton1.ImageList = this.highlighterColorImages;
			this.highlighterButton1.Location = new System.Drawing.Point(8, 16);
			this.highlighterButton1.Name = "highlighterButton1";
			this.highlighterButton1.Size = new System.Drawing.Size(40, 40);
			this.highlighterButton1.TabIndex = 6;
			this.highlighterButton1.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// highlighterButton2
			// 
			this.highlighterButton2.BackColor = System.Drawing.Color.LightGray;
			this.highlighterButton2.ImageIndex = 1;
			this.highlighterButton2.ImageList = this.highlighterColorImages;
			this.highlighterButton2.Location = new System.Drawing.Point(56, 16);
			this.highlighterButton2.Name = "highlighterButton2";
			this.highlighterButton2.Size = new System.Drawing.Size(40, 40);
			this.highlighterButton2.TabIndex = 7;
			this.highlighterButton2.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// highlighterButton3
			// 
			this.highlighterButton3.BackColor = System.Drawing.Color.LightGray;
			this.highlighterButton3.ImageIndex = 2;
			this.highlighterButton3.ImageList = this.highlighterColorImages;
			this.highlighterButton3.Location = new System.Drawing.Point(104, 16);
			this.highlighterButton3.Name = "highlighterButton3";
			this.highlighterButton3.Size = new System.Drawing.Size(40, 40);
			this.highlighterButton3.TabIndex = 8;
			this.highlighterButton3.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// highlighterButton4
			// 
			this.highlighterButton4.BackColor = System.Drawing.Color.LightGray;
			this.highlighterButton4.ImageIndex = 3;
			this.highlighterButton4.ImageList = this.highlighterColorImages;
			this.highlighterButton4.Location = new System.Drawing.Point(152, 16);
			this.highlighterButton4.Name = "highlighterButton4";
			this.highlighterButton4.Size = new System.Drawing.Size(40, 40);
			this.highlighterButton4.TabIndex = 9;
			this.highlighterButton4.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// highlighterButton5
			// 
			this.highlighterButton5.BackColor = System.Drawing.Color.LightGray;
			this.highlighterButton5.ImageIndex = 4;
			this.highlighterButton5.ImageList = this.highlighterColorImages;
			this.highlighterButton5.Location = new System.Drawing.Point(200, 16);
			this.highlighterButton5.Name = "highlighterButton5";
			this.highlighterButton5.Size = new System.Drawing.Size(40, 40);
			this.highlighterButton5.TabIndex = 10;
			this.highlighterButton5.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// penControlBox
			// 
			this.penControlBox.Controls.Add(this.DrawButton);
			this.penControlBox.Controls.Add(this.EraseButton);
			this.penControlBox.Location = new System.Drawing.Point(512, 0);
			this.penControlBox.Name = "penControlBox";
			this.penControlBox.Size = new System.Drawing.Size(152, 64);
			this.penControlBox.TabIndex = 15;
			this.penControlBox.TabStop = false;
			this.penControlBox.Text = "Pen Control";
			// 
			// DrawButton
			// 
			this.DrawButton.BackColor = System.Drawing.Color.Black;
			this.DrawButton.Image = ((System.Drawing.Image)(resources.GetObject("DrawButton.Image")));
			this.DrawButton.Location = new System.Drawing.Point(16, 16);
			this.DrawButton.Name = "DrawButton";
			this.DrawButton.Size = new System.Drawing.Size(56, 40);
			this.DrawButton.TabIndex = 6;
			this.DrawButton.Click += new System.EventHandler(this.DrawButton_Click);
			// 
			// updateTimer
			// 
			this.updateTimer.Enabled = true;
			this.updateTimer.Interval = 500;
			this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.fileMenuItem,
																					  this.editMenuItem,
																					  this.helpMenu});
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.saveMenuItem,
																						 this.saveAsMenuItem,
																						 this.exitMenuItem});
			this.fileMenuItem.Text = "File";
			// 
			// saveMenuItem
			// 
			this.saveMenuItem.Enabled = false;
			this.saveMenuItem.Index = 0;
			this.saveMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.saveMenuItem.Text = "Save";
			this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
			// 
			// saveAsMenuItem
			// 
			this.saveAsMenuItem.Index = 1;
			this.saveAsMenuItem.Text = "Save As...";
			this.saveAsMenuItem.Click += new System.EventHandler(this.saveAsMenuItem_Click);
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 2;
			this.exitMenuItem.Text = "Exit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// editMenuItem
			// 
			this.editMenuItem.Index = 1;
			this.editMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.sketchPropertiesMenuItem,
																						 this.clearSketchMenuItem});
			this.editMenuItem.Text = "Edit";
			// 
			// sketchPropertiesMenuItem
			// 
			this.sketchPropertiesMenuItem.Index = 0;
			this.sketchPropertiesMenuItem.Text = "Sketch Properties...";
			this.sketchPropertiesMenuItem.Click += new System.EventHandler(this.sketchPropertiesMenuItem_Click);
			// 
			// clearSketchMenuItem
			// 
			this.clearSketchMenuItem.Index = 1;
			this.clearSketchMenuItem.Text = "Clear Sketch";
			this.clearSketchMenuItem.Click += new System.EventHandler(this.clearSketchMenuItem_Click);
			// 
			// helpMenu
			// 
			this.helpMenu.Index = 2;
			this.helpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.aboutMenuItem});
			this.helpMenu.Text = "Help";
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 0;
			this.aboutMenuItem.Text = "About SketchML...";
			this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "xml";
			this.saveFileDialog.Filter = "XML Ink Files|*.xml|GIF Ink Files|*.gif|All files|*.*";
			this.saveFileDialog.Title = "Save Sketch as XML file";
			this.saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog_FileOk);
			// 
			// Sketch
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(800, 494);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.timedInkPicture);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Sketch";
			this.Text = m_defaultTitle;
			this.penColorBox.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.highlighterColorBox.ResumeLayout(false);
			this.penControlBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			Application.Run(new Sketch());
			
		}

		/// <summary>
		/// Applies the default pen: selecting penColor1 also calls updateColor.
		/// </summary>
		private void resetTools()
		{
			selectButton(this.penColor1);
			goToDrawMode();
		}

		/// <summary>
		/// Pen and highlighter buttons share one selection, so picking a highlighter clears the pen
		/// button's highlight too.
		/// </summary>
		private void selectButton(Button selectedButton)
		{
			if (m_currentColorButton != null)
			{
				m_currentColorButton.BackColor = Color.LightGray;
			}
			m_currentColorButton = selectedButton;
			m_currentColorButton.BackColor = Color.Black;
			updateColor();
		}

		private void buttonColor_Click(object sender, System.EventArgs e)
		{
			// Shared handler for all ten color buttons; the sender tells which one was clicked.
			selectButton((Button)sender);
		}

		/// <summary>
		/// Maps the selected button to a canvas mode and color. A button not listed here leaves the
		/// canvas mode unchanged.
		/// </summary>
		private void updateColor()
		{
			if(m_currentColorButton != null)
			{
				if (m_currentColorButton.Equals(penColor1))
				{
					timedInkPicture.setModePen(Color.Black);
				}
				else if (m_currentColorButton.Equals(penColor2)) 
				{
					timedInkPicture.setModePen(Color.Red);
				}
				else if (m_currentColorButton.Equals(penColor3)) 
				{
					timedInkPicture.setModePen(Color.Green);
				}
				else if (m_currentColorButton.Equals(penColor4)) 
				{
					timedInkPicture.setModePen(Color.Blue);
				}
				else if (m_currentColorButton.Equals(penColor5))
				{
					timedInkPicture.setModePen(Color.Purple);
				}
				else if (m_currentColorButton.Equals(highlighterButton1))
				{
					timedInkPicture.setModeHighlight(Color.Orange);
				}
				else if (m_currentColorButton.Equals(highlighterButton2))
				{
					timedInkPicture.setModeHighlight(Color.Yellow);
				}
				else if (m_currentColorButton.Equals(highlighterButton3))
				{
					timedInkPicture.setModeHighlight(Color.LimeGreen);
				}
				else if (m_currentColorButton.Equals(highlighterButton4))
				{
					timedInkPicture.setModeHighlight(Color.SkyBlue);
				}
				else if (m_currentColorButton.Equals(highlighterButton5))
				{
					timedInkPicture.setModeHighlight(Color.HotPink);
				}
			}
		}

		private void goToDrawMode()
		{
			timedInkPicture.EditingMode = InkOverlayEditingMode.Ink;
			// Switches the canvas back to ink collection and resets the toolbar colors to show
			// Draw as active.
			timedInkPicture.setManualEraseActivation(false);
			
			EraseButton.BackColor = Color.LightGray;
			DrawButton.BackColor = Color.Black;
		}

		private void goToEraseMode()
		{
			// Switches the canvas to delete mode with manual erase on, and marks Erase as the
			// active tool.
			timedInkPicture.EditingMode = InkOverlayEditingMode.Delete;
			timedInkPicture.setManualEraseActivation(true);
			
			EraseButton.BackColor = Color.Black;
			DrawButton.BackColor = Color.LightGray;
		}

		private void eraseButton_Click(object sender, System.EventArgs e)
		{
			// Clicks are ignored while a stroke is being collected. Otherwise ink is disabled
			// during the mode change and its earlier state is restored afterwards.
			if (!timedInkPicture.CollectingInk) 
			{
				// save the state of ink enabled (better readability)
				bool inkEnabled = timedInkPicture.InkEnabled;

				// temporarily turn off ink collection
				timedInkPicture.InkEnabled = false;

				// Only switches when not already erasing, so repeated clicks change nothing.
				if (!timedInkPicture.inManualEraseMode())
				{
					goToEraseMode();
				}

				// return state of ink enabled back to previous state
				timedInkPicture.InkEnabled = inkEnabled;
			}
		}

		private void DrawButton_Click(object sender, System.EventArgs e)
		{
			if(!timedInkPicture.CollectingInk) 
			{
				// save the state of ink enabled (better readability)
				bool inkEnabled = timedInkPicture.InkEnabled;

				// temporarily turn off ink collection
				timedInkPicture.InkEnabled = false;

				// Only switches back when the canvas is in manual erase mode.
				if (timedInkPicture.inManualEraseMode())
				{
					goToDrawMode();
				}

				// return state of ink enabled back to previous state
				timedInkPicture.InkEnabled = inkEnabled;
			}
		}

		private void updateTimer_Tick(object sender, System.EventArgs e)
		{
			if (m_strokeCatalog != null)
			{
				// Repaints only when the catalog reports a change, at most every 500 ms.
				if(m_strokeCatalog.update(timedInkPicture))
					timedInkPicture.Invalidate();
			}
		}

		private void saveMenuItem_Click(object sender, System.EventArgs e)
		{
			// Without a file name the dialog is shown; the actual write happens in
			// saveFileDialog_FileOk.
			if(m_filename == null)
			{
				// ask for a filename
				saveFileDialog.ShowDialog();
			}
			else
			{
				saveFile(m_filename);
			}
		}

		/// <summary>
		/// Returns true when the caller may discard the sketch. With no modifications it returns
		/// true without prompting. Yes saves to the known file or asks for one; OK from the dialog
		/// means FileOk accepted the file, because FileOk cancels the dialog when saveFile fails.
		/// No returns true and Cancel returns false; any other result falls through to the final
		/// true.
		/// </summary>
		private bool saveModifications()
		{
			if(m_dataSaver.isModified())
			{
				SavePrompt savePrompt = new SavePrompt();

				DialogResult result = savePrompt.ShowDialog(this);

				// if the user wants to save the changes...
				if(result.Equals(DialogResult.Yes))
				{
					if(m_filename != null)
					{
						// ...and they've opened or saved the file before: overwrite, and
						// continue with the initialize new sketch only if the file is saved
						return saveFile(m_filename);
					}
					else
					{
						// ...and they haven't opened or saved the file before: setup save dialog
						DialogResult fileResult = saveFileDialog.ShowDialog(this);

						// if the user accepted the file save settings...
						if(fileResult.Equals(DialogResult.OK))
						{
							// continue with the initialize new sketch after the file is saved
							return true;
						}
						else
						{
							// otherwise don't close the document
							return false;
						}
					}
				}
				// if they don't want to save the changes then...
				else if(result.Equals(DialogResult.No))
				{
					// continue with the initialize new sketch
					return true;
				}
				// if the user cancels then...
				else if(result.Equals(DialogResult.Cancel))
				{
					// don't continue
					return false;
				}
			}

			return true;
		}

		private void clearSketchMenuItem_Click(object sender, System.EventArgs e)
		{
			// A cancelled or failed save keeps the current sketch.
			if(saveModifications())
			{
				this.initializeNewSketch();
			}
		}

		private void sketchPropertiesMenuItem_Click(object sender, System.EventArgs e)
		{
			// The dialog is given the current values, and only fields it reports as changed are
			// copied back.
			SketchPropertiesDialogBox sketchPropertiesDialogBox =
				new SketchPropertiesDialogBox(
				timedInkPicture.getXResolution(),
				timedInkPicture.getYResolution(),
				m_units,
				m_hasUserStudy,
				m_userStudyName,
				m_username,
				m_sketchId,
				m_domain);

			sketchPropertiesDialogBox.ShowDialog(this);

			if(sketchPropertiesDialogBox.DialogResult.Equals(DialogResult.OK) &&
				sketchPropertiesDialogBox.hasUpdatedValues())
			{
				if(sketchPropertiesDialogBox.isUsernameChanged())
				{
					m_username = sketchPropertiesDialogBox.getUsername();
					m_dataSaver.setUsername(m_username);
				}

				if(sketchPropertiesDialogBox.isSketchIdChanged())
				{
					m_sketchId = sketchPropertiesDialogBox.getSketchId();
					m_dataSaver.setSketchId(m_sketchId);
				}

				if(sketchPropertiesDialogBox.isDomainChanged())
				{
					m_domain = sketchPropertiesDialogBox.getDomain();
					m_dataSaver.setDomain(m_domain);
				}

				// The new name is always stored, but it is sent only while a study is enabled.
				// Example: study off, name changed to "X" and the study turned on together. This
				// step stores X and skips the DataSaver; the next step sets m_hasUserStudy and
				// then sends X.
				if(sketchPropertiesDialogBox.isUserStudyNameChanged())
				{
					m_userStudyName = sketchPropertiesDialogBox.getUserStudyName();
					if(m_hasUserStudy)
					{
						m_dataSaver.setStudyName(m_userStudyName);
					}
				}

				if(sketchPropertiesDialogBox.isHasUserStudyChanged())
				{
					m_hasUserStudy = sketchPropertiesDialogBox.getHasUserStudy();
					if(!m_hasUserStudy)
					{
						m_dataSaver.removeStudyName();
					}
					else
					{
						m_dataSaver.setStudyName(m_userStudyName);
					}
				}
			}
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			// Close runs OnClosing, so unsaved changes are offered for saving before exit.
			Close();
		}

		private void saveFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Remember which filename we got for next time
			m_filename = saveFileDialog.FileName;

			// Do appropriate save; a failed save keeps the dialog open
			e.Cancel = !saveFile(m_filename);
		}

		private bool saveFile(string filename)
		{
			// The suffix check is case-sensitive, so "a.GIF" is saved as XML.
			if(filename.EndsWith(".gif"))
			{
				// A GIF that could not be written leaves the title and Save as they were
				if(!SaveDrawingToGif(filename))
				{
					return false;
				}
			}
			else
			{
				SaveDrawingToXML(filename);
			}

			// Strip the path from filename
			// Math.Max keeps the start index valid when filename holds no path,
			// in which case LastIndexOf returns -1.
			string localFilename = filename.Substring(Math.Max(0, filename.LastIndexOf(Path.DirectorySeparatorChar) + 1));
			// Example: "C:\docs\a.xml" has its last separator at index 7, so the substring starts
			// at 8 and the title becomes "SketchML - a.xml".
			this.Text = "SketchML - " + localFilename;
			// A filename is now known, so plain saves are possible
			saveMenuItem.Enabled = true;
			// XML saves always reach this point.
			return true;
		}

		private void saveAsMenuItem_Click(object sender, System.EventArgs e)
		{
			// Saving happens in the FileOk handler, not here.
			saveFileDialog.ShowDialog(this);
		}

		protected override void OnClosing( CancelEventArgs e ) 
		{
			// Overide OnClosing to give the new user chance to save their work before
			// application terminates
			if(!saveModifications())
			{
				// Cancelling keeps the form open when the user cancels the prompt or the save
				// fails.
				e.Cancel = true;
			}
			else
			{
				base.OnClosing(e);
			}
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			// Shown modally with this form as owner.
			AboutBox box = new AboutBox();

			box.ShowDialog(this);
		}
	}
}
