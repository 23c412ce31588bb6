/*
 * Reads a DXF drawing as alternating group-code and value lines, measures it and returns an
 * indented XML report. Analyse resets the shared state (bounding box, total length, part list,
 * block flag), then hands the same StringReader to a Process method at each entity start. Each
 * Process method consumes that entity's lines, widens the bounding box and adds to LinearLength.
 * Circles become Hole entries, while polylines are tested as Nut, then Rectangle, and otherwise
 * kept as Shape; a matching earlier part has its Quantity raised instead of being added again.
 * Analyse then writes Document attributes and one child element per part, and XMLPrettyPrint
 * indents the result.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Text;


namespace DXFAnalyzer
{
	/// <summary>
	/// Plain 2D point with value-style operators; equality compares each coordinate within
	/// Tolerance rather than exactly, so points produced by different arithmetic can still match.
	/// </summary>
	class DblPoint
	{
		protected const double Tolerance=0.000001;
		public double X;
		public double Y;
		
		public DblPoint()
		{
			X=0;
			Y=0;
		}
		
		public DblPoint(double IniX,double IniY)
		{
			X=IniX;
			Y=IniY;
		}
		
		/// <summary>
		/// True when both coordinates differ by less than 0.000001; e.g. (1, 2) and (1.0000004, 2)
		/// are equal. Both operands are dereferenced, so neither may be null.
		/// </summary>
		public static bool operator ==(DblPoint Pt1,DblPoint Pt2)
		{
			return (Math.Abs(Pt1.X-Pt2.X)<Tolerance && Math.Abs(Pt1.Y-Pt2.Y)<Tolerance);
		}
		
		public static bool operator !=(DblPoint Pt1,DblPoint Pt2)
		{
			return (Math.Abs(Pt1.X-Pt2.X)>Tolerance || Math.Abs(Pt1.Y-Pt2.Y)>Tolerance);
		}
		
		public static DblPoint operator +(DblPoint Pt1,DblPoint Pt2)
		{
			return new DblPoint(Pt1.X+Pt2.X,Pt1.Y+Pt2.Y);
		}
		
		public static DblPoint operator -(DblPoint Pt1,DblPoint Pt2)
		{
			return new DblPoint(Pt1.X-Pt2.X,Pt1.Y-Pt2.Y);
		}
		
		public static DblPoint operator *(DblPoint Pt1,DblPoint Pt2)
		{
			return new DblPoint(Pt1.X*Pt2.X,Pt1.Y*Pt2.Y);
		}
		
		/// <summary>
		/// Divides component by component; a zero component in the divisor gives 0 for that
		/// component instead of infinity or NaN, e.g. (6,4)/(3,0) is (2,0).
		/// </summary>
		public static DblPoint operator /(DblPoint Pt1,DblPoint Pt2)
		{
			return new DblPoint((Pt2.X!=0)?Pt1.X/Pt2.X:0,(Pt2.Y!=0)?Pt1.Y/Pt2.Y:0);
		}
		
		/// <summary>
		/// Delegates to the tolerant == after a cast, so an argument of another type throws
		/// InvalidCastException.
		/// </summary>
		public override bool Equals(object Pt)
		{
			return(this==(DblPoint)Pt);
		}
		
		public override int GetHashCode()
		{
			return (int)(X+Y);
		}
	}
	
	/// <summary>
	/// Base for counted part kinds: Name tags the kind, Properties holds its measurements as text,
	/// and Quantity counts how many matching entities were found.
	/// </summary>
	class MetaObject
	{
		/// <summary>
		/// Absolute tolerance used by subclasses when matching dimensions, e.g. radii 5.00 and 5.05
		/// count as the same part.
		/// </summary>
		protected const double Tolerance=0.1;
		public string Name;
		public string Properties;
		public int Quantity;
		
		public MetaObject(string IniName,string IniProperties)
		{
			Name=IniName;
			Properties=IniProperties;
			// Starts at 1 because an object is created only when its first occurrence is found;
			// later matches call IncreaseQuantity.
			Quantity=1;
		}
		
		public void IncreaseQuantity()
		{
			Quantity++;
		}
	}
	
	/// <summary>
	/// Properties is the circle radius as text, as written by ProcessCircle.
	/// </summary>
	class Hole : MetaObject
	{
		public Hole(string IniProperties) : base("Hole",IniProperties)
		{
		}
		
		/// <summary>
		/// Parses both radii and matches them within 0.1; parsing uses the current culture, the
		/// same culture ProcessCircle formats the radius with.
		/// </summary>
		public bool Compare(string CompareProperties)
		{
			double d1,d2;
			
			d1=Convert.ToDouble(Properties);
			d2=Convert.ToDouble(CompareProperties);
			return(Math.Abs(d2-d1)<Tolerance);		
		}

		public XmlElement Report(XmlDocument XmlDoc)
		{
			XmlElement XmlNew;
			XmlAttribute Att;
			
			double Radius;
			
			XmlNew=XmlDoc.CreateElement("Hole");
			Att=XmlDoc.CreateAttribute("Radius");
			Att.Value=Properties;
			XmlNew.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("Quantity");
			Att.Value=Convert.ToString(Quantity);
			XmlNew.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("LinearLength");
			Radius=Convert.ToDouble(Properties);
			// Total circumference of all holes of this size: with radius 2 and Quantity 3 the
			// value is 3*2*pi*2, about 37.70.
			Att.Value=Convert.ToString(Quantity*(2*Math.PI*Radius));
			XmlNew.Attributes.Append(Att);
			return XmlNew;
		}
	}
	
	/// <summary>
	/// Properties is the distance between opposite vertices measured by TestForNut, as text.
	/// </summary>
	class Nut : MetaObject
	{
		public Nut(string IniProperties) : base("Nut",IniProperties)
		{
		}
		
		public bool Compare(string CompareProperties)
		{
			double d1,d2;
			
			d1=Convert.ToDouble(Properties);
			d2=Convert.ToDouble(CompareProperties);
			return(Math.Abs(d2-d1)<Tolerance);		
		}
		
		public XmlElement Report(XmlDocument XmlDoc)
		{
			XmlElement XmlNew;
			XmlAttribute Att;
			
			XmlNew=XmlDoc.CreateElement("Nut");
			// The stored distance is written unchanged under the attribute name Radius.
			Att=XmlDoc.CreateAttribute("Radius");
			Att.Value=Properties;
			XmlNew.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("Quantity");
			Att.Value=Convert.ToString(Quantity);
			XmlNew.Attributes.Append(Att);
			return XmlNew;
		}
	}

	/// <summary>
	/// Properties holds "width height" separated by one space, as built by TestForRectangle.
	/// </summary>
	class Rectangle : MetaObject
	{
		public Rectangle(string IniProperties) : base("Rectangle",IniProperties)
		{
		}
		
		/// <summary>
		/// Both strings must contain two space-separated numbers; width and height are each
		/// compared within 0.1 in the given order, so a 10 by 20 and a 20 by 10 rectangle stay
		/// separate entries.
		/// </summary>
		public bool Compare(string CompareProperties)
		{
			string[] Dims=Properties.Split(' ');
			double Width1=Convert.ToDouble(Dims[0]);
			double Height1=Convert.ToDouble(Dims[1]);
			string[] Dims2=CompareProperties.Split(' ');
			double Width2=Convert.ToDouble(Dims2[0]);
			double Height2=Convert.ToDouble(Dims2[1]);
			return(Math.Abs(Width2-Width1)<Tolerance && Math.Abs(Height2-Height1)<Tolerance);		
		}
		
		public XmlElement Report(XmlDocument XmlDoc)
		{
			XmlElement XmlNew;
			XmlAttribute Att;
			
			XmlNew=XmlDoc.CreateElement("Rectangle");
			string[] Dims=Properties.Split(' ');
			Att=XmlDoc.CreateAttribute("Width");
			Att.Value=Dims[0];
			XmlNew.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("Height");
			Att.Value=Dims[1];
			XmlNew.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("Quantity");
			Att.Value=Convert.ToString(Quantity);
			XmlNew.Attributes.Append(Att);
			return XmlNew;
		}
	}

	/// <summary>
	/// Properties is "Id count;x y;x y;..." as built by TestForShape, one semicolon-separated field
	/// per vertex after the header.
	/// </summary>
	class Shape : MetaObject
	{
		public Shape(string IniProperties) : base("Shape",IniProperties)
		{
		}
		
		/// <summary>
		/// The Id is not compared: two outlines match when the vertex counts agree and each vertex,
		/// in order, equals its counterpart within DblPoint's tolerance. E.g. "A 2;0 0;1 0" matches
		/// "B 2;0 0;1 0" but not "A 2;1 0;0 0".
		/// </summary>
		public bool Compare(string CompareProperties)
		{
			bool IsEqual=false;
			string[] LinePropertiesArray=Properties.Split(';');
			string[] IdVertexArray=LinePropertiesArray[0].Split(' ');
			string[] LinePropertiesArray2=CompareProperties.Split(';');
			string[] IdVertexArray2=LinePropertiesArray2[0].Split(' ');
			int VertexCount=Convert.ToInt32(IdVertexArray[1]);
			int VertexCount2=Convert.ToInt32(IdVertexArray2[1]);
			if(VertexCount==VertexCount2)
			{
				IsEqual=true;
				// C starts at 1 because field 0 is the header; the count from the header bounds
				// the loop, so the string must hold that many vertex fields.
				for(int C=1;C<=VertexCount2;C++)
				{
					string[] Vertex=LinePropertiesArray[C].Split(' ');
					string[] Vertex2=LinePropertiesArray2[C].Split(' ');
					DblPoint Pt1=new DblPoint(Convert.ToDouble(Vertex[0]),Convert.ToDouble(Vertex[1]));
					DblPoint Pt2=new DblPoint(Convert.ToDouble(Vertex2[0]),Convert.ToDouble(Vertex2[1]));
					if(Pt1!=Pt2)
						return (false);
				}
			}
			return (IsEqual);
		}
		
		public XmlElement Report(XmlDocument XmlDoc)
		{
			XmlElement XmlNew;
			XmlAttribute Att;
			
			XmlNew=XmlDoc.CreateElement("Shape");
			string[] LinePropertiesArray=Properties.Split(';');
			Att=XmlDoc.CreateAttribute("Id");
			string[] IdVertexArray=LinePropertiesArray[0].Split(' ');
			// Only the Id and Quantity are reported; the vertex list serves only for matching.
			Att.Value=IdVertexArray[0];
			XmlNew.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("Quantity");
			Att.Value=Convert.ToString(Quantity);
			XmlNew.Attributes.Append(Att);
			return XmlNew;
		}
	}
	
	public partial class DXFAnalyzer
	{
		/// <summary>
		/// Tolerance is used by Round to snap near-integer extents; the other two are relative
		/// tolerances, multiplied by a measured length in TestForNut and TestForRectangle.
		/// </summary>
		const double Tolerance=0.000001;
		const double ToleranceNut=0.000001;
		const double ToleranceRectangle=0.000001;
		/// <summary>
		/// Running bounding box over every measured entity; it starts inverted at the double
		/// extremes so the first Min or Max call takes the real coordinate.
		/// </summary>
		double XMin;
		double YMin;
		double XMax;
		double YMax;
		/// <summary>
		/// Set by any coordinate update; while false, Analyse reports width and height as Unknown
		/// rather than the difference of the initial extremes.
		/// </summary>
		bool MinMaxInitialized;
		/// <summary>
		/// Sum of the lengths of all lines, polyline edges, circle circumferences and arc lengths
		/// outside block definitions.
		/// </summary>
		double LinearLength;
		/// <summary>
		/// Holds Hole, Nut, Rectangle and Shape objects in order of first occurrence; matching and
		/// reporting recognise the kind by its runtime type name string.
		/// </summary>
		ArrayList MetaObjects;
		/// <summary>
		/// True between BLOCK and ENDBLK, while entities belong to a block definition and are not
		/// measured.
		/// </summary>
		bool IsBloc;
		
		/// <summary>
		/// All state is reset here, so one instance can analyse several drawings one after another,
		/// but not concurrently.
		/// </summary>
		public string Analyse(string StrDXF)
		{
			XMin=double.MaxValue;
			YMin=double.MaxValue;
			XMax=double.MinValue;
			YMax=double.MinValue;
			MinMaxInitialized=false;
			IsBloc=false;
			LinearLength=0;
			MetaObjects=new ArrayList();
			
			StringReader CodeReader=new StringReader(StrDXF);
			do
			{
				// Each DXF item is two lines, a group code then its value; the null-conditional
				// keeps end of input from throwing so the check below can stop the loop.
				string FieldCode=CodeReader.ReadLine()?.Trim();
				string FieldValue=CodeReader.ReadLine()?.Trim();
				// Only code 0 starts an entity; the chosen Process method reads on from the same
				// reader, and the pairs it leaves unread fall through this switch until the next
				// code 0.
				switch(FieldCode)
				{
					case "0":
					{
						switch(FieldValue)
						{
							case "LINE":
							{
								if(!IsBloc)
									ProcessLine(CodeReader);
								break;
							}
							case "POLYLINE":
							{
								if(!IsBloc)
									ProcessPolyline(CodeReader);
								break;
							}
							case "LWPOLYLINE":
							{
								if(!IsBloc)
									ProcessLwPolyline(CodeReader);
								break;
							}
							case "CIRCLE":
							{
								if(!IsBloc)
									ProcessCircle(CodeReader);
								break;
							}
							case "ARC":
							{
								if(!IsBloc)
									ProcessArc(CodeReader);
								break;
							}
							case "BLOCK":
							{
								IsBloc=true;
								break;
							}
							case "ENDBLK":
							{
								IsBloc=false;
								break;
							}
						}
						break;
					}
				}
				
				// A missing code or value line, or the EOF marker, ends reading.
				if(FieldCode==null || FieldValue==null || FieldValue=="EOF")
					break;
			}while (true);
			
			XmlDocument XmlDoc=new XmlDocument();
			XmlElement XmlRoot;
			XmlRoot=XmlDoc.CreateElement("Document");
			XmlDoc.AppendChild(XmlRoot);
			XmlAttribute Att;
			Att=XmlDoc.CreateAttribute("Width");
			// Extents are snapped by Round, so 99.9999995 is reported as 100; the total length is
			// written unrounded.
			Att.Value=(MinMaxInitialized)?Convert.ToString(Round(XMax-XMin)):"Unknown";
			XmlRoot.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("Height");
			Att.Value=(MinMaxInitialized)?Convert.ToString(Round(YMax-YMin)):"Unknown";
			XmlRoot.Attributes.Append(Att);
			Att=XmlDoc.CreateAttribute("LinearLength");
			Att.Value=Convert.ToString(LinearLength);
			XmlRoot.Attributes.Append(Att);
			foreach(object O in MetaObjects)
			{
				// Dispatch is by full type name, so renaming a class or the namespace drops that
				// kind from the report.
				switch(O.GetType().ToString())
				{
					case "DXFAnalyzer.Hole":
					{
						Hole Obj=(Hole)O;
						XmlRoot.AppendChild(Obj.Report(XmlDoc));
					}
					break;
					case "DXFAnalyzer.Nut":
					{
						Nut Obj=(Nut)O;
						XmlRoot.AppendChild(Obj.Report(XmlDoc));
					}
					break;
					case "DXFAnalyzer.Rectangle":
					{
						Rectangle Obj=(Rectangle)O;
						XmlRoot.AppendChild(Obj.Report(XmlDoc));
					}
					break;
					case "DXFAnalyzer.Shape":
					{
						Shape Obj=(Shape)O;
						XmlRoot.AppendChild(Obj.Report(XmlDoc));
					}
					break;
				}
			}
			// The XML is serialised and re-parsed only to indent it; an empty string comes back if
			// parsing fails.
			return(XMLPrettyPrint(XmlDoc.InnerXml));
		}
		
		/// <summary>
		/// Reads the start point (10, 20) and end point (11, 21) and stops right after code 21. A
		/// line from (0,0) to (3,4) adds 5. If input ends first, ReadLine returns null and Trim
		/// throws.
		/// </summary>
		private void ProcessLine(StringReader Reader)
		{
			double X1=0;
			double Y1=0;
			double X2=0;
			double Y2=0;
			string FieldCode,FieldValue;
			
			do
			{
				FieldCode=Reader.ReadLine().Trim();
				FieldValue=Reader.ReadLine().Trim();
				switch(FieldCode)
				{
					case "10":
						{
							X1=Convert.ToDouble(FieldValue);
							XMin=Math.Min(XMin,X1);
							XMax=Math.Max(XMax,X1);
							MinMaxInitialized=true;
						}
						break;
					case "11":
						{
							X2=Convert.ToDouble(FieldValue);
							XMin=Math.Min(XMin,X2);
							XMax=Math.Max(XMax,X2);
							MinMaxInitialized=true;
						}
						break;
					case "20":
						{
							Y1=Convert.ToDouble(FieldValue);
							YMin=Math.Min(YMin,Y1);
							YMax=Math.Max(YMax,Y1);
							MinMaxInitialized=true;
						}
						break;
					case "21":
						{
							Y2=Convert.ToDouble(FieldValue);
							YMin=Math.Min(YMin,Y2);
							YMax=Math.Max(YMax,Y2);
							MinMaxInitialized=true;
						}
						break;
				}
			}while (FieldCode!="21");
			LinearLength+=Math.Sqrt((X1-X2)*(X1-X2)+(Y1-Y2)*(Y1-Y2));
		}
	
		/// <summary>
		/// Reads a heavy polyline, whose header is followed by VERTEX entities and ends at SEQEND;
		/// points are stored from the vertices only.
		/// </summary>
		private void ProcessPolyline(StringReader Reader)
		{
			int VertexCount=0;
			bool Closed=false;
			double X=0;
			double Y=0;
			DblPoint[] Vertices=null;
			ArrayList AllVertices=new ArrayList();
			string Id=String.Empty;
			string FieldCode,FieldValue;

			do
			{
				FieldCode=Reader.ReadLine().Trim();
				FieldValue=Reader.ReadLine().Trim();
				switch(FieldCode)
				{
					case "0":
						{
							switch(FieldValue)
							{
								case "VERTEX":
								{
									VertexCount++;
									break;
								}
							}
						}
						break;
					case "5":
						{
							// The handle read before the first VERTEX is the polyline's own;
							// vertices carry their own handles.
							if(VertexCount==0)
								Id=FieldValue;
						}
						break;
					case "70":
						{
							// Bit 1 of the flags marks a closed polyline. Flags after the first VERTEX
							// belong to the vertices.
							if(VertexCount==0)
								Closed=((Convert.ToInt32(FieldValue)&1)==1)?true:false;
						}
						break;
					case "10":
						{
							X=Convert.ToDouble(FieldValue);
							XMin=Math.Min(XMin,X);
							XMax=Math.Max(XMax,X);
							MinMaxInitialized=true;
						}
						break;
					case "20":
						{
							Y=Convert.ToDouble(FieldValue);
							YMin=Math.Min(YMin,Y);
							YMax=Math.Max(YMax,Y);
							MinMaxInitialized=true;
							// A point is stored when its Y arrives, paired with the latest X;
							// header coordinates still widen the bounding box but are not stored.
							if(VertexCount>0)
								AllVertices.Add(new DblPoint(X,Y));
						}
						break;
				}
			}while (FieldValue!="SEQEND");
			
			// A closed outline that repeats its first point at the end would otherwise count the
			// closing edge twice and fail the vertex-count tests below.
			if(Closed && (DblPoint)AllVertices[AllVertices.Count-1]==(DblPoint)AllVertices[0])
				AllVertices.RemoveAt(AllVertices.Count-1);
				
			Vertices=(DblPoint[])AllVertices.ToArray(typeof(DblPoint));
			// Sums the open edges; the edge from last back to first is added only when Closed. A
			// closed unit square of four vertices gives 3 + 1 = 4.
			for(int C=1;C<Vertices.Length;C++)
				LinearLength+=Math.Sqrt((Vertices[C-1].X-Vertices[C].X)*(Vertices[C-1].X-Vertices[C].X)+(Vertices[C-1].Y-Vertices[C].Y)*(Vertices[C-1].Y-Vertices[C].Y));
			if(Closed)
				LinearLength+=Math.Sqrt((Vertices[Vertices.Length-1].X-Vertices[0].X)*(Vertices[Vertices.Length-1].X-Vertices[0].X)+(Vertices[Vertices.Length-1].Y-Vertices[0].Y)*(Vertices[Vertices.Length-1].Y-Vertices[0].Y));
			
			// Each test registers its own match, and Shape is the fallback only when neither
			// matched; since they need 6 and 4 vertices, at most one can succeed.
			bool IsNut=TestForNut(Id,Vertices,Closed);
			bool IsRect=TestForRectangle(Id,Vertices,Closed);
			if(!IsNut && !IsRect)
				TestForShape(Id,Vertices,Closed);
		}
		
		/// <summary>
		/// Lightweight polylines carry all vertices inline; code 90 gives the count and each code
		/// 20 completes one vertex.
		/// </summary>
		private void ProcessLwPolyline(StringReader Reader)
		{
			// Starts at 1 so reading continues until at least one vertex arrives even before code
			// 90; it stops once the declared count is read, e.g. 90 = 4 stops after the fourth Y.
			int PointCount=1;
			int VertexCount=0;
			bool Closed=false;
			double X=0;
			double Y=0;
			DblPoint[] Vertices=null;
			ArrayList AllVertices=new ArrayList();
			string Id=String.Empty;

			do
			{
				string FieldCode=Reader.ReadLine().Trim();
				string FieldValue=Reader.ReadLine().Trim();
				switch(FieldCode)
				{
					case "5":
						{
							Id=FieldValue;
						}
						break;
					case "90":
						{
							PointCount=Convert.ToInt32(FieldValue);
						}
						break;
					case "70":
						{
							Closed=((Convert.ToInt32(FieldValue)&1)==1)?true:false;
						}
						break;
					case "10":
						{
							X=Convert.ToDouble(FieldValue);
							XMin=Math.Min(XMin,X);
							XMax=Math.Max(XMax,X);
							MinMaxInitialized=true;
						}
						break;
					case "20":
						{
							Y=Convert.ToDouble(FieldValue);
							YMin=Math.Min(YMin,Y);
							YMax=Math.Max(YMax,Y);
							MinMaxInitialized=true;
							AllVertices.Add(new DblPoint(X,Y));
							VertexCount++;
						}
						break;
				}
			}while (VertexCount<PointCount);

			if(Closed && (DblPoint)AllVertices[AllVertices.Count-1]==(DblPoint)AllVertices[0])
				AllVertices.RemoveAt(AllVertices.Count-1);
				
			Vertices=(DblPoint[])AllVertices.ToArray(typeof(DblPoint));
			for(int C=1;C<Vertices.Length;C++)
				LinearLength+=Math.Sqrt((Vertices[C-1].X-Vertices[C].X)*(Vertices[C-1].X-Vertices[C].X)+(Vertices[C-1].Y-Vertices[C].Y)*(Vertices[C-1].Y-Vertices[C].Y));
			if(Closed)
				LinearLength+=Math.Sqrt((Vertices[Vertices.Length-1].X-Vertices[0].X)*(Vertices[Vertices.Length-1].X-Vertices[0].X)+(Vertices[Vertices.Length-1].Y-Vertices[0].Y)*(Vertices[Vertices.Length-1].Y-Vertices[0].Y));

			bool IsNut=TestForNut(Id,Vertices,Closed);
			bool IsRect=TestForRectangle(Id,Vertices,Closed);
			if(!IsNut && !IsRect)
				TestForShape(Id,Vertices,Closed);
		}
		
		/// <summary>
		/// Stops after the radius (code 40), so center codes must precede it. A circle at (5,5)
		/// with radius 2 widens the box to 3..7 in both axes and adds about 12.57.
		/// </summary>
		private void ProcessCircle(StringReader Reader)
		{
			double X=0;
			double Y=0;
			double Radius=0;
			string FieldCode,FieldValue;
			
			do
			{
				FieldCode=Reader.ReadLine().Trim();
				FieldValue=Reader.ReadLine().Trim();
				switch(FieldCode)
				{
					case "10":
						{
							X=Convert.ToDouble(FieldValue);
						}
						break;
					case "20":
						{
							Y=Convert.ToDouble(FieldValue);
						}
						break;
					case "40":
						{
							Radius=Convert.ToDouble(FieldValue);
						}
						break;
				}
			}while (FieldCode!="40");
			XMin=Math.Min(XMin,X-Radius);
			XMax=Math.Max(XMax,X+Radius);
			YMin=Math.Min(YMin,Y-Radius);
			YMax=Math.Max(YMax,Y+Radius);
			MinMaxInitialized=true;
			LinearLength+=2*Math.PI*Radius;
			bool Found=false;
			// Every existing Hole within 0.1 of this radius is incremented; a new Hole is added
			// only when none matched. The radius goes in as text and is parsed back in
			// Hole.Compare.
			foreach(object O in MetaObjects)
				switch(O.GetType().ToString())
				{
					case "DXFAnalyzer.Hole":
					{
						Hole Obj=(Hole)O;
						if(Obj.Compare(Radius.ToString()))
						{
							Obj.IncreaseQuantity();
							Found=true;
						}
					}
					break;
				}
			if(!Found)
				MetaObjects.Add(new Hole(Radius.ToString()));
		}
		
		/// <summary>
		/// Reads center, radius and start/end angles in degrees, stopping after the end angle (code
		/// 51). The arc is taken counter-clockwise from Degree1 to Degree2.
		/// </summary>
		private void ProcessArc(StringReader Reader)
		{
			double Xc=0;
			double Yc=0;
			double X1=0;
			double Y1=0;
			double X2=0;
			double Y2=0;
			double Radius=0;
			double Degree1=0;
			double Degree2=0;
			string FieldCode,FieldValue;
			
			do
			{
				FieldCode=Reader.ReadLine().Trim();
				FieldValue=Reader.ReadLine().Trim();
				switch(FieldCode)
				{
					case "10":
						{
							Xc=Convert.ToDouble(FieldValue);
						}
						break;
					case "20":
						{
							Yc=Convert.ToDouble(FieldValue);
						}
						break;
					case "40":
						{
							Radius=Convert.ToDouble(FieldValue);
						}
						break;
					case "50":
						{
							Degree1=Convert.ToDouble(FieldValue);
						}
						break;
					case "51":
						{
							Degree2=Convert.ToDouble(FieldValue);
						}
						break;
				}
			}while (FieldCode!="51");
			
			Degree1=NormalizeAngle(Degree1);
			Degree2=NormalizeAngle(Degree2);
			
			bool Test=false;
			// A start angle above the end angle means the arc wraps through 0 degrees and reaches
			// its circle's rightmost point, e.g. 350 to 10.
			if(Degree1>Degree2)
				XMax=Math.Max(XMax,Xc+Radius);
			// Repeated for 90, 180 and 270 degrees: the arc contains the angle if it starts below
			// it and ends above it or wraps, or starts above it, wraps and ends above it. E.g. 45
			// to 135 reaches the top, so YMax becomes Yc+Radius.
			if(Degree1<90)
			{
				if(Degree2>90 || Degree1>Degree2)
					Test=true;
				else
					Test=false;
			}
			else
			{
				if(Degree2>90 && Degree1>Degree2)
					Test=true;
				else
					Test=false;
			}
			if(Test)
				YMax=Math.Max(YMax,Yc+Radius);
				
			if(Degree1<180)
			{
				if(Degree2>180 || Degree1>Degree2)
					Test=true;
				else
					Test=false;
			}
			else
			{
				if(Degree2>180 && Degree1>Degree2)
					Test=true;
				else
					Test=false;
			}
			if(Test)
				XMin=Math.Min(XMin,Xc-Radius);
				
			if(Degree1<270)
			{
				if(Degree2>270 || Degree1>Degree2)
					Test=true;
				else
					Test=false;
			}
			else
			{
				if(Degree2>270 && Degree1>Degree2)
					Test=true;
				else
					Test=false;
			}
			if(Test)
				YMin=Math.Min(YMin,Yc-Radius);
				
			// The endpoints bound the box as well, since an arc crossing no axis direction, e.g.
			// 10 to 80 degrees, lies between them.
			X1=Xc+Radius*Math.Cos(ToRadians(Degree1));
			Y1=Yc+Radius*Math.Sin(ToRadians(Degree1));
			X2=Xc+Radius*Math.Cos(ToRadians(Degree2));
			Y2=Yc+Radius*Math.Sin(ToRadians(Degree2));

			XMin=Math.Min(XMin,X1);
			YMin=Math.Min(YMin,Y1);
			XMax=Math.Max(XMax,X1);
			YMax=Math.Max(YMax,Y1);
			XMin=Math.Min(XMin,X2);
			YMin=Math.Min(YMin,Y2);
			XMax=Math.Max(XMax,X2);
			YMax=Math.Max(YMax,Y2);
			
			MinMaxInitialized=true;
			// Length is the radius times the swept angle; with a wrap, 350 to 10 on radius 1
			// sweeps 20 degrees, giving 2*pi*20/360, about 0.349.
			if(Degree1<Degree2)
				LinearLength+=2*Math.PI*Radius*(Degree2-Degree1)/360;
			else
				LinearLength+=2*Math.PI*Radius*(360-Degree1+Degree2)/360;
		}
		
		/// <summary>
		/// Maps an angle into the 0 to 360 range: 370 becomes 10, and -30 becomes 330 since the
		/// second branch removes whole negative turns and adds one full turn.
		/// </summary>
		public static double NormalizeAngle(double Angle)
		{
			if(Angle>0)
				return(Angle-Math.Floor(Angle/360)*360);
			else
				return(Angle-Math.Floor(Angle/-360)*-360+360);
		}
		
		public static double ToRadians(double Angle)
		{
			return (Angle*Math.PI/180);
		}
		
		/// <summary>
		/// Returns the document indented, or an empty string when the input is not well-formed XML.
		/// </summary>
		public static string XMLPrettyPrint(string XML) 
		{
			//This will hold our Formatted XML
			String Return = "";
			//This worker helps us format the XML
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			XmlTextWriter wr = new XmlTextWriter(ms, Encoding.Unicode);
			
			XmlDocument workingDoc = new XmlDocument();
			try
			{
				//Load the document
				workingDoc.LoadXml(XML);
				//We want indenting
				wr.Formatting = Formatting.Indented;
				//Write to the memory stream
				workingDoc.WriteContentTo(wr);
				// Flushing before rewinding puts the buffered text into the stream so the reader
				// below sees all of it.
				wr.Flush();
				ms.Flush();
				//Return the formatted XML
				ms.Position = 0;
				StreamReader sr = new StreamReader(ms);
				Return = sr.ReadToEnd();
			}
			catch (System.Xml.XmlException)
			{
			}
			//Close the workin objects and return the string
			ms.Close();
			wr.Close();
			return Return;
		}
		
		/// <summary>
		/// Euclidean distance between two points, used by TestForRectangle.
		/// </summary>
		private double DoubleDistance(DblPoint Point1,DblPoint Point2)
		{
			return(Math.Sqrt((Point1.X-Point2.X)*(Point1.X-Point2.X)+(Point1.Y-Point2.Y)*(Point1.Y-Point2.Y)));
		}
		
		/// <summary>
		/// A closed six-vertex outline counts as a nut when the three diagonals joining opposite
		/// vertices (0-3, 1-4, 2-5) agree within a relative 0.000001; a regular hexagon of side 5
		/// has all three at 10.
		/// </summary>
		private bool TestForNut(string Id,DblPoint[] Vertices,bool Closed)
		{
			bool IsNut=false;
			if(Closed && Vertices.Length==6)
			{
				double[] Distances=new double[3];
				for(int C=3;C<Vertices.Length;C++)
				{
					double X1=Vertices[C-3].X;
					double Y1=Vertices[C-3].Y;
					double X2=Vertices[C].X;
					double Y2=Vertices[C].Y;
					
					Distances[C-3]=Math.Sqrt((X1-X2)*(X1-X2)+(Y1-Y2)*(Y1-Y2));
				}
				// Each difference is measured against a fraction of one of the lengths, so the
				// test scales with drawing size.
				if(Math.Abs(Distances[0]-Distances[1])<Distances[0]*ToleranceNut &&
					Math.Abs(Distances[1]-Distances[2])<Distances[1]*ToleranceNut &&
					Math.Abs(Distances[2]-Distances[0])<Distances[2]*ToleranceNut)
				{
					IsNut=true;
				}
				if(IsNut)
				{
					// The diagonal length is the nut's size key; nuts within 0.1 of each other are
					// merged.
					double NutWidth=Distances[0];
					bool Found=false;
					foreach(object O in MetaObjects)
					{
						switch(O.GetType().ToString())
						{
							case "DXFAnalyzer.Nut":
							{
								Nut ThisNut=(Nut)O;
								if(ThisNut.Compare(NutWidth.ToString()))
								{
									ThisNut.IncreaseQuantity();
									Found=true;
								}
							}
							break;
						}
					}
					if(!Found)
						MetaObjects.Add(new Nut(NutWidth.ToString()));
				}
			}
			return(IsNut);
		}
		
		/// <summary>
		/// A closed four-vertex outline whose opposite sides match pairwise and whose diagonals
		/// match is a rectangle; each rule is relative to the first side's length.
		/// </summary>
		private bool TestForRectangle(string Id,DblPoint[] Vertices,bool Closed)
		{
			bool IsRect=false;
			if(Closed && Vertices.Length==4)
			{
				double Prec=DoubleDistance(Vertices[0],Vertices[1])*ToleranceRectangle;
				if(
				Math.Abs(DoubleDistance(Vertices[0],Vertices[1])-DoubleDistance(Vertices[2],Vertices[3]))<Prec &&
				Math.Abs(DoubleDistance(Vertices[1],Vertices[2])-DoubleDistance(Vertices[3],Vertices[0]))<Prec &&
				Math.Abs(DoubleDistance(Vertices[0],Vertices[2])-DoubleDistance(Vertices[1],Vertices[3]))<Prec
				)
				{
					IsRect=true;
					// Width is the first side (0 to 1) and Height the next (1 to 2), so the same
					// rectangle started at another vertex may swap them, 10 by 20 versus 20 by 10.
					string Width=DoubleDistance(Vertices[0],Vertices[1]).ToString();
					string Height=DoubleDistance(Vertices[1],Vertices[2]).ToString();
					string Dimension=Width+" "+Height;
					bool Found=false;
					foreach(object O in MetaObjects)
					{
						switch(O.GetType().ToString())
						{
							case "DXFAnalyzer.Rectangle":
							{
								Rectangle Rect=(Rectangle)O;
								if(Rect.Compare(Dimension))
								{
									Rect.IncreaseQuantity();
									Found=true;
								}
							}
							break;
						}
					}
					if(!Found)
						MetaObjects.Add(new Rectangle(Dimension));
				}
			}
			return(IsRect);
		}
		
		/// <summary>
		/// Any other outline is kept with its vertices, so only the same outline at the same place
		/// adds to a shape's quantity.
		/// </summary>
		private void TestForShape(string Id,DblPoint[] Vertices,bool Closed)
		{
			// E.g. Id "2F" with vertices (0,0),(4,0),(4,3) gives "2F 3;0 0;4 0;4 3"; numbers are
			// formatted in the current culture and parsed back the same way in Shape.Compare.
			string ShapeProperties=Id+" "+Vertices.Length.ToString();
			foreach(DblPoint Vertex in Vertices)
				ShapeProperties+=";"+Vertex.X.ToString()+" "+Vertex.Y.ToString();
			bool Found=false;
			foreach(object O in MetaObjects)
			{
				switch(O.GetType().ToString())
				{
					case "DXFAnalyzer.Shape":
					{
						Shape ThisShape=(Shape)O;
						if(ThisShape.Compare(ShapeProperties))
						{
							ThisShape.IncreaseQuantity();
							Found=true;
						}
					}
					break;
				}
			}
			if(!Found)
				MetaObjects.Add(new Shape(ShapeProperties));
		}
		
		/// <summary>
		/// Snaps a value within 0.000001 of an integer to that integer, e.g. 9.9999995 becomes 10
		/// and 3.0000004 becomes 3; other values are returned unchanged.
		/// </summary>
		private double Round(double Number)
		{
			if(Math.Abs(Number-Math.Ceiling(Number))<Tolerance)
				return(Math.Ceiling(Number));
			else if(Math.Abs(Number-Math.Floor(Number))<Tolerance)
				return(Math.Floor(Number));
			else
				return(Number);
		}
	}
}
