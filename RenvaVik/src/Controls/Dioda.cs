/*
 * Draws a round indicator lamp on a PictureBox as an anti-aliased radial gradient with an outlined
 * ellipse. Changing DiodeState starts a timer, and each tick raises a shared counter that the
 * Paint handler uses to step the lamp's colour between lit and darkened, so the lamp fades instead
 * of switching at once. The Paint, Resize and Tick handlers are attached in Init, which both
 * constructors call after InitializeComponent. When DiodeRegion is on, the control is clipped to
 * an ellipse that is rebuilt on every resize.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using RenvaVik.Functions;
using System.Drawing.Design;

namespace RenvaVik.Controls
{
	public class Dioda : PictureBox
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Color _color;
		private bool _zapalona;
		private int _gruboscRamki;
		private Color _kolorRamki;
		private bool _region;
		/// <summary>
		/// Zero means no fade is running, and the Paint handler then draws the steady lit or dark
		/// colour.
		/// </summary>
		private float Licznik;     // licznik tyknięæ zmiany stanu
		private Timer tm = new Timer();
		private float _Krokow = 8;      // ile tyknięæ na zmianê stanu
		private float _Wygaszenie=200;  // wartoœci wygaszania 2..200 zwyk³e max 255 mo¿na dawaæ wiêcej ni¿ 255 jak ktoœ chce biel mieæ a nie wszelkie kolory

		public Dioda()
		{
			// This call is required by the Windows.Forms Designer.
			//
			InitializeComponent();
			Init();
		}
		public Dioda(System.ComponentModel.IContainer container)
		{
			container.Add(this);
				//
				// Required for Windows.Forms Class Composition Designer support
				//
			InitializeComponent();
			Init();
		}
		private void Init()
		{
			this.Paint +=new PaintEventHandler(ucDioda_Paint);
			this.Resize+=new EventHandler(Dioda_Resize);
			
			_color=System.Drawing.Color.Red;
			_zapalona=true;
			_gruboscRamki=3;
			_kolorRamki=Color.Black;
			_Krokow=8;
			_Wygaszenie=200;
			
			tm.Enabled=false;
			// DiodeTime reports this interval times ten, so 10 here shows up as the default of
			// 100.
			tm.Interval=10;
			tm.Tick+=new EventHandler(tm_Tick);
		}
		#region Interna
		private void Dioda_Resize(object sender, EventArgs e)
		{

			if (_region)
			{
				this.Region=this.TworzRegion();
			}
			this.Refresh();
		}
		private void tm_Tick(object sender, EventArgs e)
		{
			Licznik++;
			this.Refresh();
			// The counter goes 1, 2 and so on up to _Krokow+1. With 8 steps the ninth tick stops
			// the timer and resets the counter to 0, and the last Refresh paints the steady state.
			if (Licznik>_Krokow)
			{
				tm.Enabled=false;
				Licznik=0;
				this.Refresh();
			}
		}
		private void ucDioda_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
			GraphicsPath GP=new GraphicsPath();
			GP.AddEllipse(_gruboscRamki-1,_gruboscRamki-1,Width+1 -_gruboscRamki*2,Height+1-_gruboscRamki*2);
			PathGradientBrush PG=new PathGradientBrush(GP);
			Color surroundColor;
			// korekta jasnoœci
			if (DiodeState==false)
			{
				PG.CenterColor=HSBColor.ShiftBrighness(Color.White,-100);
				// Fading out, the shift grows by _Wygaszenie/_Krokow per tick. With 200 and 8 that
				// is 25, so tick 3 gives -75, and when idle the full -200 is used.
				if (Licznik>0)
					surroundColor=HSBColor.ShiftBrighness(_color,(-(Licznik*(_Wygaszenie/_Krokow))));
				else
					surroundColor=HSBColor.ShiftBrighness(_color,(-_Wygaszenie));
			}
			else
			{
				PG.CenterColor=HSBColor.ShiftBrighness(Color.White,0);
				if (Licznik>0)
					surroundColor=HSBColor.ShiftBrighness(_color,(-((_Krokow-Licznik)*(_Wygaszenie/_Krokow))));
				else
					surroundColor=_color;
			}
			// Puts the gradient centre about a third of the way in from the top-left, so the
			// highlight sits off-centre.
			PG.CenterPoint=new PointF((Width+_gruboscRamki)/3,(Height+_gruboscRamki)/3);
			PG.SurroundColors=new Color[]{surroundColor};
			e.Graphics.FillRectangle(PG,0,0,Width,Height);
			Pen P=new Pen(this._kolorRamki,_gruboscRamki);
			// A pen is drawn centred on its path, so the ellipse is inset by half the border width
			// (integer division) to keep the whole stroke inside the control.
			e.Graphics.DrawEllipse(P,_gruboscRamki/2,_gruboscRamki/2,Width-(_gruboscRamki/2)*2-1,Height-(_gruboscRamki/2)*2-1);
			PG.Dispose();
			P.Dispose();
			GP.Dispose();
		}
		public System.Drawing.Region TworzRegion()
		{
			GraphicsPath gp=new GraphicsPath();
			// Uses the same half-width inset as the border, widened by a pixel on each side, so
			// the clip region does not cut off the outline.
			gp.AddEllipse(_gruboscRamki/2-1,_gruboscRamki/2-1,Width-(_gruboscRamki/2)*2+1,Height-(_gruboscRamki/2)*2+1);
			return new Region(gp);
		}
		#endregion
		#region Public Properties
		[Category("Stany")]
		[Browsable(true)]
		[Description("Region diody")]
		[DefaultValue(false)] 
		public bool DiodeRegion
		{
			get
			{
				return _region;
			}
			set
			{
				_region=value;
				// Reuses the resize handler so the new region setting is applied and repainted at
				// once.
				Dioda_Resize(null,null);
			}
		}

		[Category("Stany")]
		[Browsable(true)]
		[Description("Określa, czy dioda się swieci czy może się nie świeci")]
		[DefaultValue(true)] 
		public bool DiodeState
		{
			get
			{
				return _zapalona;
			}
			set
			{
				if (_zapalona!=value)
				{
					_zapalona=value;
					// An interval of 1 comes from DiodeTime values of 10 to 19. In that case the
					// change is painted at once, with no fade.
					if (tm.Interval==1)
						Refresh();
					else
						tm.Enabled=true;
				}
			}
		}
		[Category("Stany")]
		[Browsable(true)]
		[Description("Określa kolor diody")]
		[DefaultValue(typeof(Color),"Red")] 
		public Color DiodeColor
		{
			get
			{
				return _color;
			}
			set
			{
				_color=value;
				Refresh();
			}
		}
		[Category("Stany")]
		[Browsable(true)]
		[Description("Określa czas w ms zmiany stanu")]
		[DefaultValue(100)] 
		public Int32 DiodeTime
		{
			get
			{
				return tm.Interval*10;
			}
			set
			{
				// Values below 10 are raised to 10. Integer division loses the remainder, so
				// setting 125 gives an interval of 12 and the getter then returns 120.
				if (value<10) value=10;
				tm.Interval=value/10;
				Refresh();
			}
		}
		[Category("Stany")]
		[Browsable(true)]
		[Description("Określa wartość wygaszenia diody")]
		[DefaultValue(200)] 
		public float DiodeDarkShift
		{
			get
			{
				return this._Wygaszenie;
			}
			set
			{
				_Wygaszenie=value;
				Refresh();
			}
		}

		[Category("Stany")]
		[Browsable(true)]
		[Description("Określa kolor ramki diody")]
		[DefaultValue(typeof(Color),"Black")] 
		public Color DiodeBorderColor
		{
			get
			{
				return _kolorRamki;
			}
			set
			{
				_kolorRamki=value;
				Refresh();
			}
		}
		[Category("Stany")]
		[Browsable(true)]
		[Description("Określa grubosc ramki diody")]
		[DefaultValue(3)] 
		public int DiodeBorderWidth
		{
			get
			{
				return _gruboscRamki;
			}
			set
			{
				_gruboscRamki=value;
				Refresh();
			}
		}
		[Category("Stany")]
		[Browsable(true)]
		[Description("Określa ilość zmian koloru z ON na OFF i odwrotnie")]
		[DefaultValue(10)] 
		public float DiodeStep
		{
			get
			{
				return _Krokow;
			}
			set
			{
				// Nothing is repainted here. The new count only affects the next fade.
				_Krokow=value;
			}
		}

		#endregion
		#region Component Designer generated code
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
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
