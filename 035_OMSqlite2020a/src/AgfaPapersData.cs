/*
 * Keeps the set of paper widths enabled for each surface of a minilab's Agfa configuration,
 * checked against a fixed catalogue of widths. Reads start from WidthsList, a fresh unselected
 * entry for each catalogue width, and mark an entry selected when a matching AgfaWidth row exists.
 * SetAgfaPaperLists rewrites one surface's widths by diffing the stored list against the requested
 * one. AvailablePaperSizes lists every stored width with a display label.
 */
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OMSqlite2020a
	{
	public class AgfaPapersData : IAgfaPaperData
		{
		/// <summary>
		/// The catalogue of widths the selection lists offer; AvailablePaperSizes labels stored
		/// widths in millimetres.
		/// </summary>
		public int[ ] Widths ( )
			{
			return new int[ ]{ 89,95,102,120,127,152,165,178,203,254,305 };
			}
		/// <summary>
		/// Builds new objects on each call, so callers can set IsSelected without affecting other
		/// results.
		/// </summary>
		public AgfaPaperList[ ] WidthsList ( )
			{
			List< AgfaPaperList > retVal = new List< AgfaPaperList > ();

			foreach( int i in Widths ( ) )
				{
				retVal.Add ( new AgfaPaperList () { IsSelected=false, Width=i }  );
				}
			return( retVal.ToArray ( ) );
			}
		/// <summary>
		/// A width counts as selected if any surface of the named minilab stores it. Each catalogue
		/// width costs one Any() query.
		/// </summary>
		public AgfaPaperList[ ] GetAgfaPaperLists ( string minilabname )
			{
			AgfaPaperList[] widths = WidthsList ();
			using( OM2020Entities ent = new OM2020Entities() )
				{
				foreach( AgfaPaperList wid in widths )
					{
					wid.IsSelected = ent.AgfaWidths
						.Where ( p => p.AgfaSurface.Agfa.Minilab.Name == minilabname
						&& p.Width == wid.Width ).Any ( );
					}
				}
			return( widths );
			}
		/// <summary>
		/// Same as the overload above, but only rows with the given surface number count.
		/// </summary>
		public AgfaPaperList[ ] GetAgfaPaperLists ( string minilabname,int surface )
			{
			AgfaPaperList[] widths = WidthsList ();
			using( OM2020Entities ent = new OM2020Entities() )
				{
				foreach( AgfaPaperList wid in widths )
					{
					bool isSelected = ent.AgfaWidths.Where ( p => p.AgfaSurface.Agfa.Minilab.Name == minilabname
						&& p.AgfaSurface.Surface == surface 
						&& p.Width == wid.Width ).Any ( );
					wid.IsSelected = isSelected;
					}
				}
			return( widths );
			}
		/// <summary>
		/// Finds or creates the surface row, then adds requested widths that are not stored and
		/// removes stored widths that are not requested. For example, with stored {89, 102} and
		/// requested {102, 152}, 152 is added, 89 is removed and del is 1.
		/// </summary>
		public bool SetAgfaPaperLists ( string minilabname,int surface,string surfaceName,
			List< int > agfaPaperLists,out int del )
			{
			// Assigned first, so every return path, including the surface removal, reports zero
			// unless widths are removed below.
			del = 0;
			using( OM2020Entities ent = new OM2020Entities() )
				{
				// An unknown minilab name yields Guid.Empty here, because FirstOrDefault on a Guid
				// returns its default.
				Guid minilabId = ent.Minilabs.Where ( p => p.Name == minilabname ).Select ( 
					p => p.MinilabId).FirstOrDefault ( );
				AgfaSurface surf = ent.AgfaSurfaces
					.Where ( p => p.Agfa.MinilabId == minilabId
					&& p.Surface == surface ).FirstOrDefault ( );
				Guid surfaceId;
				if (surf != null)
					{
					// An empty request removes the whole surface row and returns at once, leaving
					// del at 0.
					if (agfaPaperLists.Count == 0)
						{
						ent.AgfaSurfaces.Remove ( surf );
						return ( MinilabData.SaveEntitities ( ent ) );
						}
					surfaceId = surf.Id;
					}
				else
					{
					// With no row yet, a new surface is added under a fresh id; surfaceName is
					// used only here. The surface is added even when agfaPaperLists is empty.
					AgfaSurface agfaSurface = new AgfaSurface ();
					agfaSurface.Id = Guid.NewGuid ();
					agfaSurface.MinilabId = minilabId;
					agfaSurface.Surface = surface;
					agfaSurface.Surfacename = surfaceName;
					ent.AgfaSurfaces.Add ( agfaSurface );
					surfaceId = agfaSurface.Id;
					}
				IQueryable< AgfaWidth > tableWidth = ent.AgfaWidths
					.Where ( p => p.AgfaSurface.MinilabId == minilabId
					&& p.AgfaSurface.Surface == surface );
				// Materialised before any new width is added, so currentList holds only stored
				// widths. tableWidth stays a deferred query and is re-run for each delete below.
				List< int > currentList = tableWidth.Select ( width => width.Width ).ToList ();
				List< int > notFound = currentList.Where ( p => !agfaPaperLists.Contains ( p ) ).ToList ();

				// add new ones
					{ foreach( int newOne in agfaPaperLists.Where ( p => !currentList.Contains( p ) ).ToList ( ) )
						{
						AgfaWidth aw = new AgfaWidth();
						aw.Width = newOne;
						aw.Id = Guid.NewGuid ();
						aw.Surface_id = surfaceId;
						ent.AgfaWidths.Add ( aw );
						}
					}
				// delete old ones
					{
					foreach( int notFounds in notFound )
						{
						// Each width to drop is queried afresh, removed from the context and
						// counted in del.
						AgfaWidth toDel = tableWidth.Where ( p => p.Width == notFounds )
							.FirstOrDefault ( );
						ent.AgfaWidths.Remove ( toDel );
						del++;
						}
					}
				return( MinilabData.SaveEntitities ( ent ) );
				}
			}
		public AgfaChannel[ ] AvailablePaperSizes ( string minilabname )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				List< AgfaChannel > retVal = new List< AgfaChannel > ();

				// Returns rows from all surfaces of the minilab, ascending by width. The label
				// joins surface name, width and "mm", so a surface named "X" at width 152 gives "X
				// 152 mm".
				foreach( AgfaWidth aw in ent.AgfaWidths
					.Where ( p => p.AgfaSurface.Agfa.Minilab.Name == minilabname ).OrderBy ( p => p.Width ))
					{
					AgfaChannel el = new AgfaChannel ( aw.AgfaSurface.Surface,aw.AgfaSurface.Surfacename,
						aw.Width,( aw.AgfaSurface.Surfacename + " " + aw.Width.ToString() + " mm" ) );
					retVal.Add ( el );
					}
				return( retVal.ToArray ( ) );
				}
			}
		}
	}
