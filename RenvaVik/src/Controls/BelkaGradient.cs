/*
 * Draws a linear gradient between two colours over the whole control and writes a text on top of
 * it. The text is drawn either horizontally with DrawString in the full client rectangle or, when
 * vertical, as a glyph path rotated by -90 degrees and placed by the two alignments. All settings
 * live in one private struct; every property setter stores its value and calls Refresh, and a
 * resize repaints too.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace RenvaVik.Controls
{
	/// <summary>
	/// Summary description for BelkaGradient.
	/// </summary>
	public class BelkaGradient : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Value-type struct kept in a field, so the property setters change its fields in place.
		/// </summary>
		private Opcje _opcje=new Opcje();
		/// <summary>
		/// Adding to the container lets the container dispose the control.
		/// </summary>
		public BelkaGradient(System.ComponentModel.IContainer container):base()
		{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
			container.Add(this);
			InitializeComponent();
			Init();
		}
		public BelkaGradient() : base()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Init();
		}
		/// <summary>
		/// Name is already "BelkaGradient" from InitializeComponent here, so that is the default
		/// text until BG_Text is set.
		/// </summary>
		private void Init()
		{
		
			_opcje._kolor1=Color.FromArgb(166,202,240);
			_opcje._kolor2=Color.FromArgb(255,255,255);
			_opcje.TXT=this.Name;
			_opcje._VertAlign=StringAlignment.Center;
			_opcje._HorAlign=StringAlignment.Center;
			_opcje._Gradient=LinearGradientMode.Horizontal;
			_opcje._Pionowy=false;

			this.Paint +=new PaintEventHandler(BelkaGradient_Paint);
			this.Resize+=new EventHandler(BelkaGradient_Resize);

		}
		#region Public Properties
		public LinearGradientMode BG_GradientMode 
		{
			get
			{return _opcje._Gradient;}
			set
			{_opcje._Gradient=value;
				Refresh();}
		}
		public Color BG_Color_1 
		{
			get
			{return _opcje._kolor1;}
			set
			{_opcje._kolor1=value;
			Refresh();}
		}
		public Color BG_Color_2 
		{
			get
			{return _opcje._kolor2;}
			set
			{_opcje._kolor2=value;
				Refresh();}
		}
		public string BG_Text 
		{
			get
			{return _opcje.TXT;}
			set
			{_opcje.TXT=value;
				Refresh();}
		}

		public StringAlignment BG_VertAlign
		{
			get
			{return _opcje._VertAlign;}
			set
			{_opcje._VertAlign=value;
				Refresh();}
		}
		public StringAlignment BG_HorAlign
		{
			get
			{return _opcje._HorAlign;}
			set
			{_opcje._HorAlign=value;
				Refresh();}
		}

		public bool BG_Vertical
		{
			get
			{return _opcje._Pionowy;}
			set
			{_opcje._Pionowy=value;
				Refresh();}
		}

		#endregion

		#region Component Designer generated code
		//Required by the Windows Form Designer
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BelkaGradient
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "BelkaGradient";
			this.Size = new System.Drawing.Size(736, 337);
			this.ResumeLayout(false);
		}
		#region Internal stuff
		private struct Opcje
		{
			public Color _kolor1;
			public Color _kolor2;
			public string TXT;
			public StringAlignment _VertAlign;
			public StringAlignment _HorAlign;
			public bool _Pionowy;
			public LinearGradientMode _Gradient;
		}
		/// <summary>
		/// The gradient spans the current size, so any resize needs a full repaint.
		/// </summary>
		private void BelkaGradient_Resize(object sender, EventArgs e)
		{
			this.Refresh();
		}
		private void BelkaGradient_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
			int Dl=this.Width;
			int Wys=this.Height;
			System.Drawing.Brush B=new LinearGradientBrush(new Rectangle(0,0,Dl,Wys),_opcje._kolor1,_opcje._kolor2,_opcje._Gradient);
			e.Graphics.FillRectangle(B,0,0,Dl,Wys);
			if (_opcje._Pionowy==true)
			{
				GraphicsPath GP=new GraphicsPath();
				SizeF S=e.Graphics.MeasureString(_opcje.TXT,this.Font);
				// Measured text size scaled by 0.75; after rotation the length lies along y and
				// the height along x.
				int Dlugosc=(int)(S.Width*0.75);
				int Wysokosc=(int)(e.Graphics.MeasureString(_opcje.TXT,this.Font).Height*0.75);
				// The path is built at the origin and moved by the matrix below.
				GP.AddString(_opcje.TXT,this.Font.FontFamily,System.Convert.ToInt32(this.Font.Style),this.Font.Size,new Point(0,0),StringFormat.GenericDefault);
				Matrix M=new Matrix();
				int Tx=0;
				int Ty=0;
				// uzgodnienie Tekstu
				if (_opcje._VertAlign==StringAlignment.Near) Ty=this.Height;
				if (_opcje._VertAlign==StringAlignment.Center) Ty=this.Height/2+Dlugosc/2;
				if (_opcje._VertAlign==StringAlignment.Far) Ty=Dlugosc;

				// The text's height lies along x; with Width 200 and Wysokosc 10, Center gives Tx
				// 95.
				if (_opcje._HorAlign==StringAlignment.Near) Tx=0;
				if (_opcje._HorAlign==StringAlignment.Center) Tx=this.Width/2-Wysokosc/2;
				if (_opcje._HorAlign==StringAlignment.Far) Tx=this.Width-Wysokosc;

				// Matrix calls prepend by default, so points are rotated about the origin first
				// and then moved by (Tx, Ty).
				M.Translate(Tx,Ty);
				M.RotateAt(-90,new Point(0,0));
				GP.Transform(M);
				System.Drawing.SolidBrush S2=new SolidBrush(this.ForeColor);
				e.Graphics.FillPath(S2,GP);
			}
			else
			{	// WERSION HORIZONTAL
				e.Graphics.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias;
				// The horizontal and vertical alignments map to StringFormat's Alignment and
				// LineAlignment within the full client rectangle.
				StringFormat SF=new StringFormat();
				SF.Alignment=_opcje._HorAlign;
				SF.LineAlignment=_opcje._VertAlign;
				e.Graphics.DrawString(_opcje.TXT,this.Font,new SolidBrush(this.ForeColor),new RectangleF(0,0,Dl,Wys),SF);

				e.Graphics.Transform.RotateAt(45,new PointF(0,0));
			}
		}
		#endregion
		#endregion
	}
}
