/*
 * Reads and updates NoritsuNet settings for a minilab, which are split between the NoritsuNet row
 * and its Minilab row. The settings read copies both rows into one NoritsuNetSettings, adds an
 * order number taken across all NoritsuNet rows, and derives flags through MinilabData.HasOption.
 * The writers hold DbLocker.Locker around their own context, change one column and save through
 * MinilabData.SaveEntitities.
 */
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
	{
	public class NoritsuNetData : INoritsuNet
		{
		/// <summary>
		/// Returns null unless both a NoritsuNet row and its Minilab exist for the id. The first
		/// lookup runs synchronously; only the Minilab fetch is awaited.
		/// </summary>
		async Task< NoritsuNetSettings > INoritsuNet.NoritsuNetAllSettings ( Guid minilabId )
			{
			NoritsuNetSettings noritsuNetSettings = new NoritsuNetSettings ();

			using( OM2020Entities ent = new OM2020Entities() )
				{
				NoritsuNet qry = ent.NoritsuNets
						.Where ( p => p.Minilab.MinilabId == minilabId ).FirstOrDefault ( );
				if (qry != null)
					{
					Minilab minilab = await ent.Minilabs
						.FirstOrDefaultAsync ( p => p.MinilabId == minilabId );

					if (minilab != null)
						{
						noritsuNetSettings.Name = minilab.Name;
						noritsuNetSettings.MaxFileSize = minilab.MaxFileSize;
						noritsuNetSettings.ClearOutput = minilab.ClearOutput;
						noritsuNetSettings.Backprintid = qry.Minilab.Backprint_id;
						// GetOrderNumber opens a second context of its own, separate from ent.
						noritsuNetSettings.OrderNumber = GetOrderNumber ( );
						// A null Extended_order reads as false.
						noritsuNetSettings.ExtendedOrder = qry.Extended_order != null
								&& ( ( bool )qry.Extended_order );
						noritsuNetSettings.Customerinfo = qry.Customerinfo;
						noritsuNetSettings.IsDuplex = MinilabData.HasOption ( qry.Minilab,
							MinilabOption.DuplexPrinter );
						noritsuNetSettings.VerifyPrinted = MinilabData.HasOption( qry.Minilab,
							MinilabOption.VerifyPrinted );
						noritsuNetSettings.Autoprint = qry.Customerinfo;
						noritsuNetSettings.ClearOutput = minilab.ClearOutput;
						noritsuNetSettings.TriggerTxt = MinilabData.HasOption ( qry.Minilab,MinilabOption.TriggerTxt );
						return( noritsuNetSettings );
						}
					}
				}
			return( null );
			}
		bool INoritsuNet.SetBackprint ( Guid minilabname,Guid? guid )
			{
			return( BackPrintData.SetBackprint ( minilabname,guid ) );
			}
		/// <summary>
		/// Returns the largest Order_number over every NoritsuNet row, not just this minilab's. Max
		/// gives null when there are no non-null values, so an empty table yields 1.
		/// </summary>
		private int GetOrderNumber ( )
			{
			using( OM2020Entities ent = new OM2020Entities() )
				{
				int? maxOrderNumber
					= ent.NoritsuNets.Select ( p => p.Order_number ).Max ( );
				if (maxOrderNumber != null)
					return ( ( int )maxOrderNumber );
				return ( 1 );
				}
			}
		bool INoritsuNet.SetExtendedOrder ( string minilabname,bool? extendedOrder )
			{
			// The lock is held across the whole query-and-save, so it runs one at a time with
			// other code that locks DbLocker.Locker.
			lock( DbLocker.Locker )
				using( OM2020Entities ent = new OM2020Entities() )
				{
				NoritsuNet qry = ent.NoritsuNets
						.Where ( p => p.Minilab.Name == minilabname ).FirstOrDefault ( );

				if (qry != null)
					{
					qry.Extended_order = extendedOrder;
					return ( MinilabData.SaveEntitities ( ent ) );
					}
				return( false );
				}
			}
		bool INoritsuNet.SetAutoCorrect ( string minilabname,byte customerinfo )
			{
			lock( DbLocker.Locker )
				using( OM2020Entities ent = new OM2020Entities() )
				{
				NoritsuNet qry = ent.NoritsuNets.Where ( p => p.Minilab.Name == minilabname ).FirstOrDefault ( );

				if (qry != null)
					{
					// Maps the code onto the nullable Customerinfo column: 1 stores false, 2
					// stores true, and any other value, including 0, stores null.
					switch (customerinfo)
						{
						case 1:
							qry.Customerinfo = false;
							break;
						case 2:
							qry.Customerinfo = true;
							break;
						default:
							qry.Customerinfo = null;
							break;
						}
					return ( MinilabData.SaveEntitities ( ent ) );
					}
				return( false );
				}
			}
		/// <summary>
		/// Writes ClearOutput on the Minilab row itself rather than on NoritsuNet, under the same
		/// lock as the other setters.
		/// </summary>
		private bool SetClearOutput ( string minilabname,bool clearOutput )
			{
			lock( DbLocker.Locker )
				using( OM2020Entities ent = new OM2020Entities() )
				{
				Minilab mini = ent.Minilabs.Where ( p => p.Name == minilabname ).FirstOrDefault();

				if (mini != null)
					{
					mini.ClearOutput = clearOutput;
					return ( MinilabData.SaveEntitities ( ent ) );
					}
				return( false );
				}
			}
		}
	}
