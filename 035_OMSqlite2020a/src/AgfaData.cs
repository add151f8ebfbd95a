/*
 * Reads and updates each minilab's Agfa settings stored through OM2020Entities, and turns the
 * AgfaSurfaces enum into display text. Surface names come from each enum member's Description
 * attribute, or from its name. A surface's number is its position in that list, so AgfaSurfaces,
 * GetAgfaPaperNumber and AgfaSurfacesDict depend on the same ordering. Each database method opens
 * and disposes its own context and finds the first Agfa row whose Minilab matches the given name
 * or id. It then either copies fields out or changes one column and saves through
 * MinilabData.SaveEntitities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace OMSqlite2020a
	{
	public class AgfaData : OMInterfaces.MinilabInterfaces.IAgfa
		{
		/// <summary>
		/// Returns one display string per AgfaSurfaces member, in the order Enum.GetValues yields
		/// them. The array position is what GetAgfaPaperNumber and AgfaSurfacesDict treat as the
		/// surface number.
		/// </summary>
		public string[] AgfaSurfaces ( )
			{
			return( EnumToList< OMInterfaces.MinilabInterfaces.AgfaSurfaces >( )
				.Select ( state => GetEnumDescription ( state ) )
				.ToArray ( ) );
			}
		/// <summary>
		/// Looks up the public field named by value.ToString() and returns the text of its first
		/// DescriptionAttribute. When the attribute is absent, it falls back to the member name.
		/// </summary>
		public string GetEnumDescription ( Enum value )
			{
			DescriptionAttribute[ ] attributes = ( DescriptionAttribute[ ] )
				value.GetType ( ).GetField ( value.ToString ( ) )
				.GetCustomAttributes ( typeof ( DescriptionAttribute ), false );

			if (attributes != null && attributes.Length > 0)
				return attributes[ 0 ].Description;

			return value.ToString ( );
			}
		/// <summary>
		/// Maps a surface description back to its position in AgfaSurfaces(). The match is exact
		/// and case-sensitive, and text not in the list gives -1.
		/// </summary>
		public int GetAgfaPaperNumber ( string paper )
			{
			string[ ] sizes = AgfaSurfaces ( );
			return( Array.IndexOf ( sizes,paper ) );
			}
		/// <summary>
		/// Builds a typed list of every value of the enum T. Each value is unboxed as an int and
		/// parsed back from its decimal text into T.
		/// </summary>
		private IEnumerable< T > EnumToList< T >( )
			{
			Type enumType = typeof ( T );

			// Can't use type constraints on value types, so have to do check like this
			if (enumType.BaseType != typeof (Enum))
				throw new ArgumentException ( "T must be of type System.Enum" );

			Array enumValArray = Enum.GetValues ( enumType );

			List< T > enumValList = new List< T > ( enumValArray.Length );

			foreach (int val in enumValArray)
				{
				enumValList.Add ( ( T )Enum.Parse ( enumType, val.ToString ( ) ) );
				}
			return enumValList;
			}
		/// <summary>
		/// Keys are the positions 0, 1, 2… in the AgfaSurfaces() array, not the enum's numeric
		/// values. With three descriptions the result is {0: first, 1: second, 2: third}.
		/// </summary>
		public Dictionary< int,string > AgfaSurfacesDict( )
			{
			Dictionary< int, string > retVal = new Dictionary< int, string > ();
			string[ ] agfaSurface = AgfaSurfaces ( );
			int surface = 0;
			foreach( string surfacename in agfaSurface )
				{
				retVal.Add ( surface,surfacename );
				surface++;
				}
			return( retVal );
			}
		/// <summary>
		/// Returns null when no Agfa row belongs to a minilab of that name. Otherwise it merges
		/// Agfa columns with the linked Minilab's output folder, IP address, size limit and
		/// backprint id. The Minilab navigation is read while the context is still open inside the
		/// using block.
		/// </summary>
		public OMInterfaces.MinilabInterfaces.AgfaSettings AgfaAllSettings ( string minilabname )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				Agfa qry = ent.Agfas.FirstOrDefault ( p => p.Minilab.Name == minilabname );

				if (qry == null)
					return( null );
				return
					( new OMInterfaces.MinilabInterfaces.AgfaSettings ()
						{
						Border = qry.Border, MaxFileSize = qry.Minilab.MaxFileSize,
						Backprintid = qry.Minilab.Backprint_id, Dealername = qry.Dealer_name,
						Dtfs = qry.Dtfs, Folder = qry.Minilab.OutputFolder,
						FolderSetup = qry.Folder_setup, IpAddress = qry.Minilab.IpAddress,
						MachineNumber = qry.Machine_number,
						Port = qry.Port,
						} );
				}
			}
		/// <summary>
		/// Same mapping as the name overload, but keyed on MinilabId, and it also fills minilabName
		/// from the linked Minilab.
		/// </summary>
		public OMInterfaces.MinilabInterfaces.AgfaSettings AgfaAllSettings ( Guid minilabId )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				Agfa qry = ent.Agfas.FirstOrDefault ( p => p.MinilabId == minilabId );

				if (qry == null)
					return( null );
				return
					( new OMInterfaces.MinilabInterfaces.AgfaSettings ()
						{
						minilabName = qry.Minilab.Name, Border = qry.Border,
						MaxFileSize = qry.Minilab.MaxFileSize,
						Backprintid = qry.Minilab.Backprint_id,
						Dealername = qry.Dealer_name, Dtfs = qry.Dtfs,
						Folder = qry.Minilab.OutputFolder, FolderSetup = qry.Folder_setup,
						IpAddress = qry.Minilab.IpAddress,
						MachineNumber = qry.Machine_number,
						Port = qry.Port,
						} );
				}
			}
		/// <summary>
		/// Delegates to BackPrintData.SetBackprint with the minilab id and backprint id and returns
		/// its result.
		/// </summary>
		public bool SetBackprintId ( Guid minilabname, Guid? id )
			{
			return( BackPrintData.SetBackprint ( minilabname, id ) );
			}
		/// <summary>
		/// Reads the backprint id of the Minilab linked to the first matching Agfa row, as a single
		/// projected query.
		/// </summary>
		public Guid? GetBackprintId ( string minilabname )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				return( ent.Agfas.Where ( p => p.Minilab.Name == minilabname)
					.Select ( p => p.Minilab.Backprint_id ).FirstOrDefault ( ) );
				}
			}
		/// <summary>
		/// Updates one column on the first matching Agfa row and returns the result of
		/// MinilabData.SaveEntitities. When no row matches, it returns false without saving.
		/// </summary>
		public bool SetDtfs ( string minilabname, bool dtfs )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				Agfa qry = ent.Agfas.Where ( p => p.Minilab.Name == minilabname).FirstOrDefault();

				if (qry != null)
					{
					qry.Dtfs = dtfs;
					return( MinilabData.SaveEntitities ( ent ) );
					}
				}
			return( false );
			}
		public bool? GetDtfs ( string minilabname )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				return      
				( ent.Agfas.Where ( p => p.Minilab.Name == minilabname )
				.Select ( p => p.Dtfs ).FirstOrDefault() );
				}
			}
		/// <summary>
		/// Same pattern as SetDtfs, but writes Dealer_name; the value is stored exactly as passed.
		/// </summary>
		public bool SetDealerName ( string minilabname, string dealername )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				Agfa qry = ent.Agfas.Where ( p => p.Minilab.Name == minilabname ).FirstOrDefault ();

				if (qry != null)
					{
					qry.Dealer_name = dealername;
					return( MinilabData.SaveEntitities ( ent ) );
					}
				}
			return( false );
			}
		public string GetDealerName ( string minilabname )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				return      
				( ent.Agfas.Where ( p => p.Minilab.Name == minilabname )
				.Select ( p => p.Dealer_name ).FirstOrDefault() );
				}
			}
		public bool SetFolderSetup ( string minilabname,bool folderSetup )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				Agfa qry = ent.Agfas.Where ( p => p.Minilab.Name == minilabname ).FirstOrDefault();

				if (qry != null)
					{
					qry.Folder_setup = folderSetup;
					return( MinilabData.SaveEntitities ( ent ) );
					}
				}
			return( false );
			}
		/// <summary>
		/// Border is nullable, so passing null stores null in the Border column.
		/// </summary>
		public bool SetBorder ( string minilabname,Byte? border )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				Agfa qry = ent.Agfas.Where ( p => p.Minilab.Name == minilabname ).FirstOrDefault();

				if (qry != null)
					{
					qry.Border = border;
					return( MinilabData.SaveEntitities ( ent ) );
					}
				}

			return( false );
			}
		}
	}
