/*
 * Mirrors one stepper drive's state and parameters in a WPF control and writes user edits back
 * over CAN as SDO requests. A periodic caller runs update(), which reads values from the shared
 * info object and compares each with a private cached copy. A control, or its row's flg_
 * visibility, is touched only when that comparison finds a change. Edit handlers work the other
 * way: they read a control, validate it, call sdo_write for the matching object index only when
 * the value differs from info, then store the accepted value in both info and the cache. Keeping
 * cache and info equal after every write stops control changes made by update() from echoing back
 * as new SDO writes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VSMD
{
	/// <summary>
	/// vsmd_configurator.xaml 的互動邏輯
	/// </summary>
	public partial class vsmd_configurator
	{
		/// <summary>
		/// Shared drive state that both directions read and write. The constructor does not set it,
		/// so it must be assigned before update() runs. Selection handlers test it for null; text
		/// commits, buttons and sdo_write use it directly.
		/// </summary>
		public vsmd_information info { get; set; }
		/// <summary>
		/// Forms the request identifier 0x600 + node_id in every sdo_write overload. With the
		/// default 0 the identifier is 0x600.
		/// </summary>
		private Byte node_id = 0x00;
		/// <summary>
		/// Device variant last applied to the controls. Because these start at 0xFF, the first
		/// update_vsmd_type call finds a difference unless info reports 0xFF as well, so the name
		/// and variant-dependent options are built at least once.
		/// </summary>
		public Byte v_type = 0xFF;
		public Byte v_mcs = 0xFF;
		public Byte v_ctrl = 0xFF;
		public Byte v_nmos = 0xFF;
		public int v_version = 0;
		/// <summary>
		/// Shows or hides the whole control from info.devInfo, acting only when the name box
		/// differs from it. A null devInfo hides the panel and resets info and the cached variant
		/// bytes. A string never equals null, so that branch runs again on every call while devInfo
		/// stays null. Only the exact text "VSMD1X7" shows the panel and starts a parameter load;
		/// any other mismatching value changes nothing here.
		/// </summary>
		unsafe public void update_visible()
		{
			if (!vsmd_devinfo.Text.Equals(info.devInfo))
			{
				if (info.devInfo == null)
				{
					this.Visibility = Visibility.Hidden;
					vsmd_devinfo.Text = "";
					info.reset();
					// Putting the caches back to 0xFF makes update_vsmd_type rebuild the name and
					// options when a device reports again.
					v_mcs = 0xFF;
					v_ctrl = 0xFF;
					v_type = 0xFF;
				}
				else if (info.devInfo.Equals("VSMD1X7"))
				{
					Visibility = Visibility.Visible;
					vsmd_devinfo.Text = info.devInfo;
					// load_parameters disables the parameter area until info.isCfg is set again.
					// Collapsing both expanders makes the newly shown panel start closed.
					load_parameters();
					expander_ctrl.IsExpanded = false;
					expander_parameters.IsExpanded = false;
				}
			}
		}
		/// <summary>
		/// Ties the parameter expander and the save button to info.isCfg, so editing and saving are
		/// possible only after a load has finished. The test against the expander's current state
		/// skips redundant writes; btn_sav simply follows the same value.
		/// </summary>
		unsafe public void update_cfg_res()
		{
			if (expander_parameters.IsEnabled != info.isCfg)
			{
				expander_parameters.IsEnabled = info.isCfg;
				btn_sav.IsEnabled = info.isCfg;
			}
		}
		/// <summary>
		/// Setting the node also relabels the control as "#" followed by the decimal id, so 5 gives
		/// "#5". A value of 0 still changes node_id but leaves the previous label in place.
		/// </summary>
		public Byte NodeId
		{
			get
			{
				return node_id;
			}
			set
			{
				node_id = value;
				if (node_id != 0)
				{
					vsmd_cid.Text = "#" + node_id;
				}
			}
		}
		/// <summary>
		/// The fields from here down to esds are the values last shown in the parameter controls.
		/// Each update_ method compares one with its counterpart in info and rewrites the control
		/// only on a difference. Because of the non-zero start values such as bdr 10, mcs 5 and acc
		/// 12000, a device reporting exactly those values never has that control written by
		/// update().
		/// </summary>
		private UInt32 bdr = 10;  //baud rate
		private UInt32 cid = 1;   //can node id
		private UInt32 mcs = 5;  // microstep count per swap
		private float spd = 0;  //target speed
		private float acc = 12000;  //target acc
		private float dec = 0;  //target dec
		private float cra = 0;  //current limit for acc
		private float crn = 0;  //current limit for non-acc
		private float crh = 0;  //current limit for heavy load
		private UInt32 s1f = 0;   //trigger front swich s1
		private UInt32 s1r = 0;   //trigger rear swich s1
		private UInt32 s2f = 0;   //trigger front swich s2
		private UInt32 s2r = 0;   //trigger rear swich s2
		private UInt32 s3f = 0;   //trigger front swich s3
		private UInt32 s3r = 0;   //trigger rear swich s3
		private UInt32 s4f = 0;   //trigger front swich s4
		private UInt32 s4r = 0;   //trigger rear swich s4
		private UInt32 s5f = 0;   //trigger front swich s5
		private UInt32 s5r = 0;   //trigger rear swich s5
		private UInt32 s6f = 0;   //trigger front swich s6
		private UInt32 s6r = 0;   //trigger rear swich s6
		private UInt32 s1 = 0;    //swich type for s1
		private UInt32 s2 = 0;    //swich type for s2
		private UInt32 s3 = 0;    //swich type for s3
		private UInt32 s4 = 0;    //swich type for s4
		private UInt32 s5 = 0;    //swich type for s5
		private UInt32 s6 = 0;    //swich type for s6
		private UInt32 pud = 0;   //pull up/down enable
		private Int32 sml = 0;  //software negative limit
		private Int32 spl = 0;   //software possive limit
		private UInt32 pae = 0;   //power always on
		private UInt32 zmd = 0;   //zero mode
		private UInt32 zar = 0;   //zero always return
		private UInt32 osv = 0;   //origin sensor
		private UInt32 snr = 0;   //signal noise resists
		private float zsd = 0;   //zero seek speed
		private Int32 zsp = 0;  //zero position
		private float zcr = 0;   //zero current limit setting
		private Int32 sds = 0;  //shake duty setting
		private UInt32 msr = 0;   //mosfet drvier setting
		private UInt32 msv = 0;   //mosfet voltage level
		private UInt32 psr = 0;   //pwm driver setting
		private UInt32 psv = 0;   //pwm voltage level
		private UInt32 emod = 0;   //encoder lock encoder mode
		private UInt32 elns = 0;   //encoder line number per encoder revolution
		private UInt32 estp = 0;   //encoder step error threshold
		private UInt32 erty = 0;   //encoder retries
		private UInt32 ez = 0;   //enable z signal
		private UInt32 edir = 0;   //encoder count direction
		private UInt32 ewr = 0;   //encoder wrong reaction
		private float eratio = 0;   //encoder ratio
		private float esds = 0;   //encoder speed smooth
		/// <summary>
		/// Rebuilds the model name and the variant-dependent options whenever info's type, control,
		/// microstep or NMOS byte changes. The name is assembled piece by piece in info.devInfo and
		/// copied to vsmd_devinfo.Text, so the next update_visible finds the two equal. Example:
		/// v_ctrl 0, v_type 2, v_nmos 'E' and CUR_MAX 4.5 give "VSMD12" + "7E-" + "045T" + "-",
		/// followed by info.v_ver.
		/// </summary>
		unsafe public void update_vsmd_type()
		{
				//check type change
			if (v_type != info.v_type || v_ctrl != info.v_ctrl)
			{
				v_type = info.v_type;
				v_ctrl = info.v_ctrl;
				// The name is rebuilt from empty each time. A v_ctrl outside 0 to 3 adds no
				// prefix, so the name then begins with "1".
				info.devInfo = "";
				if (v_ctrl==0)
				{
					info.devInfo += "VSMD";
				}
				else if (v_ctrl == 1)
				{
					info.devInfo += "VCTRL";
				}
				else if (v_ctrl == 2)
				{
					info.devInfo += "VMVD";
				}
				else if (v_ctrl == 3)
				{
					info.devInfo += "VSPD";
				}
				// Zero-mode item 6 is shown only for types 2 and 4, and item 5 only for types 3
				// and 4. Type 4 shows both, and types 0 and 1 show neither.
				if (v_type == 2 || v_type==4)
				{
					param_zmd_item6.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					param_zmd_item6.Visibility = System.Windows.Visibility.Hidden;
				}
				if (v_type == 3 || v_type == 4)
				{
					param_zmd_item5.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					param_zmd_item5.Visibility = System.Windows.Visibility.Hidden;
				}
				info.devInfo += "1";
				// Appends v_type as a decimal number, so type 3 adds the text "3", not a control
				// character.
				info.devInfo += info.v_type;
				// '1' is 0x31 and 'E' is 0x45, the same values tested further down. Only 'E' adds
				// the E marker; '1' and every other value give "7-".
				if (info.v_nmos == '1')
				{
					info.devInfo += "7-";
				}
				else if (info.v_nmos == 'E')
				{
					info.devInfo += "7E-";
				}
				else
				{
					info.devInfo += "7-";
				}
				// These are exact float comparisons. A CUR_MAX other than 2.5, 4.5 or 8.0 adds no
				// current code, so the next "-" follows the previous dash directly.
				if (info.CUR_MAX == 2.5f)
				{
					info.devInfo += "025T";
				}
				else if (info.CUR_MAX == 4.5f)
				{
					info.devInfo += "045T";
				}
				else if (info.CUR_MAX == 8.0f)
				{
					info.devInfo += "080T";
				}

				info.devInfo += "-";
				info.devInfo += info.v_ver;
				vsmd_devinfo.Text = info.devInfo;
			}
				//microstep count per swap
			if (v_mcs != info.v_mcs)
			{
				// The 64, 128 and 256 microstep choices appear only when info.v_mcs is 8; every
				// other value hides them.
				v_mcs = info.v_mcs;
				if (v_mcs==8)
				{
					param_mcs_64.Visibility = System.Windows.Visibility.Visible;
					param_mcs_128.Visibility = System.Windows.Visibility.Visible;
					param_mcs_256.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					param_mcs_64.Visibility = System.Windows.Visibility.Hidden;
					param_mcs_128.Visibility = System.Windows.Visibility.Hidden;
					param_mcs_256.Visibility = System.Windows.Visibility.Hidden;
				}
			}
				//check nmos control
			if (v_nmos != info.v_nmos)
			{
				// The three NMOS output groups appear only for 0x45 ('E'); 0x31 and any other
				// value hide them.
				v_nmos = info.v_nmos;
				if (v_nmos == 0x31)
				{
					nmos1_group.Visibility = System.Windows.Visibility.Hidden;
					nmos2_group.Visibility = System.Windows.Visibility.Hidden;
					nmos3_group.Visibility = System.Windows.Visibility.Hidden;
				}
				else if (v_nmos == 0x45)
				{
					nmos1_group.Visibility = System.Windows.Visibility.Visible;
					nmos2_group.Visibility = System.Windows.Visibility.Visible;
					nmos3_group.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					nmos1_group.Visibility = System.Windows.Visibility.Hidden;
					nmos2_group.Visibility = System.Windows.Visibility.Hidden;
					nmos3_group.Visibility = System.Windows.Visibility.Hidden;
				}
			}
		}
		/// <summary>
		/// Builds a CANopen expedited SDO download request for the drive at node_id. It uses
		/// identifier 0x600 + node_id and command byte 0x2F for one data byte. The object index
		/// goes low byte first into bytes 1 and 2, the subindex into byte 3. Example: node 3, index
		/// 0x2040 and data 2 give id 0x603 and bytes 2F 40 20 00 02 00 00 00. Callers choose the
		/// overload, and with it the size on the wire, by the type they pass, hence the explicit
		/// Byte, UInt16 and UInt32 casts.
		/// </summary>
		unsafe public void sdo_write(UInt16 m_index, Byte s_index, Byte data)
		{
			CanData sdo_msg = new CanData();
			sdo_msg.std_id = (UInt32)(0x0600 + node_id);
			sdo_msg.data = new Byte[8];
			sdo_msg.data[0] = 0x2F;
			sdo_msg.data[1] = (Byte)(m_index & 0xFF);
			sdo_msg.data[2] = (Byte)((m_index>>8) & 0xFF);
			sdo_msg.data[3] = s_index;
			sdo_msg.data[4] = data;
			sdo_msg.data[5] = 0;
			sdo_msg.data[6] = 0;
			sdo_msg.data[7] = 0;

			info.sendCommand(sdo_msg);
		}
		/// <summary>
		/// Two-byte form: command 0x2B, with the value low byte first in bytes 4 and 5. Example:
		/// index 0x2010 and 0x0101 at node 1 give id 0x601 and bytes 2B 10 20 00 01 01 00 00. Every
		/// command word sent to 0x2010 goes through this overload.
		/// </summary>
		unsafe public void sdo_write(UInt16 m_index, Byte s_index, UInt16 data)
		{
			CanData sdo_msg = new CanData();
			sdo_msg.std_id = (UInt32)(0x0600 + node_id);
			sdo_msg.data = new Byte[8];
			sdo_msg.data[0] = 0x2B;
			sdo_msg.data[1] = (Byte)(m_index & 0xFF);
			sdo_msg.data[2] = (Byte)((m_index>>8) & 0xFF);
			sdo_msg.data[3] = s_index;
			sdo_msg.data[4] = (Byte)(data&0xFF);
			sdo_msg.data[5] = (Byte)(data>>8&0xFF);
			sdo_msg.data[6] = 0;
			sdo_msg.data[7] = 0;

			info.sendCommand(sdo_msg);
		}
		/// <summary>
		/// Four-byte form with command 0x23 and the value least significant byte first. For example
		/// 0x03000102 fills bytes 4 to 7 with 02 01 00 03. The packed switch and driver groups and
		/// the baud-rate table value go out this way.
		/// </summary>
		unsafe public void sdo_write(UInt16 m_index, Byte s_index, UInt32 data)
		{
			CanData sdo_msg = new CanData();
			sdo_msg.std_id = (UInt32)(0x0600 + node_id);
			sdo_msg.data = new Byte[8];
			sdo_msg.data[0] = 0x23;
			sdo_msg.data[1] = (Byte)(m_index & 0xFF);
			sdo_msg.data[2] = (Byte)((m_index>>8) & 0xFF);
			sdo_msg.data[3] = s_index;
			sdo_msg.data[4] = (Byte)(data&0xFF);
			sdo_msg.data[5] = (Byte)(data>>8&0xFF);
			sdo_msg.data[6] = (Byte)(data>>16&0xFF);
			sdo_msg.data[7] = (Byte)(data>>24&0xFF);

			info.sendCommand(sdo_msg);
		}
		/// <summary>
		/// Signed four-byte form using the same 0x23 command. After iData is set, the four bytes
		/// are taken from the TokenValue's uData, least significant first. Target and relative
		/// positions, software limits and the zero position use this overload.
		/// </summary>
		unsafe public void sdo_write(UInt16 m_index, Byte s_index, Int32 data)
		{
			vsmd_information.TokenValue value = new vsmd_information.TokenValue();

			CanData sdo_msg = new CanData();
			sdo_msg.std_id = (UInt32)(0x0600 + node_id);
			sdo_msg.data = new Byte[8];
			sdo_msg.data[0] = 0x23;
			sdo_msg.data[1] = (Byte)(m_index & 0xFF);
			sdo_msg.data[2] = (Byte)((m_index>>8) & 0xFF);
			sdo_msg.data[3] = s_index;
			value.iData = data;
			sdo_msg.data[4] = (Byte)(value.uData&0xFF);
			sdo_msg.data[5] = (Byte)(value.uData>>8 & 0xFF);
			sdo_msg.data[6] = (Byte)(value.uData>>16 & 0xFF);
			sdo_msg.data[7] = (Byte)(value.uData>>24 & 0xFF);
			info.sendCommand(sdo_msg);
		}
		/// <summary>
		/// Float form: after fData is set, the four bytes come from uData rather than from a
		/// numeric conversion of the float. Speed, accelerations, current limits, zero seek speed,
		/// encoder ratio and smoothing, and the shake frequency all use this path.
		/// </summary>
		unsafe public void sdo_write(UInt16 m_index, Byte s_index, float data)
		{
			vsmd_information.TokenValue value = new vsmd_information.TokenValue();

			CanData sdo_msg = new CanData();
			sdo_msg.std_id = (UInt32)(0x0600 + node_id);
			sdo_msg.data = new Byte[8];
			sdo_msg.data[0] = 0x23;
			sdo_msg.data[1] = (Byte)(m_index & 0xFF);
			sdo_msg.data[2] = (Byte)((m_index>>8) & 0xFF);
			sdo_msg.data[3] = s_index;
			value.fData = data;
			sdo_msg.data[4] = (Byte)(value.uData&0xFF);
			sdo_msg.data[5] = (Byte)(value.uData>>8 & 0xFF);
			sdo_msg.data[6] = (Byte)(value.uData>>16 & 0xFF);
			sdo_msg.data[7] = (Byte)(value.uData>>24 & 0xFF);
			info.sendCommand(sdo_msg);
		}
		/// <summary>
		/// Refresh pattern shared by the parameter rows. The row's Visibility is changed only when
		/// it disagrees with info.flg_bdr. The combo box moves to info.bdr only when that differs
		/// from the cache. info.bdr is a list index, not the rate sent; param_bdr_SelectionChanged
		/// maps it through its table. The cache is set before SelectedIndex, so the
		/// SelectionChanged this triggers finds info.bdr equal to the new index and sends nothing.
		/// </summary>
		unsafe public void update_bdr()
		{
			if ((param_item_bdr.Visibility==Visibility.Visible)!=info.flg_bdr)
			{
				if (info.flg_bdr)
				{
					param_item_bdr.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_bdr.Visibility = Visibility.Hidden;
				}
			}
			if (bdr != info.bdr)
			{
				bdr = info.bdr;
				param_bdr.SelectedIndex = (int)bdr;
			}
		}
		/// <summary>
		/// Same pattern for the node id list. Here the list index is itself the id that
		/// param_cid_SelectionChanged writes as one byte.
		/// </summary>
		unsafe public void update_cid()
		{
			if ((param_item_cid.Visibility == Visibility.Visible) != info.flg_cid)
			{
				if (info.flg_cid)
				{
					param_item_cid.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_cid.Visibility = Visibility.Hidden;
				}
			}
			if (cid != info.cid)
			{
				cid = info.cid;
				param_cid.SelectedIndex = (int)cid;
			}
		}
		/// <summary>
		/// Same pattern. info.mcs is the list index, which the handler writes unchanged as one byte
		/// to 0x2022.
		/// </summary>
		unsafe public void update_mcs()
		{
			if ((param_item_mcs.Visibility == Visibility.Visible) != info.flg_mcs)
			{
				if (info.flg_mcs)
				{
					param_item_mcs.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_mcs.Visibility = Visibility.Hidden;
				}
			}
			if (mcs != info.mcs)
			{
				mcs = info.mcs;
				param_mcs.SelectedIndex = (int)mcs;
			}
		}
		/// <summary>
		/// Text-box version of the pattern. The speed is shown with no decimals, so 1500.6 appears
		/// as "1501". Comparing against the cache keeps the box from being rewritten on every pass
		/// while the value is unchanged.
		/// </summary>
		unsafe public void update_spd()
		{
			if ((param_item_spd.Visibility == Visibility.Visible) != info.flg_spd)
			{
				if (info.flg_spd)
				{
					param_item_spd.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_spd.Visibility = Visibility.Hidden;
				}
			}
			if (spd != info.spd)
			{
				spd = info.spd;
				param_spd.Text = spd.ToString("f0");
			}
		}
		/// <summary>
		/// Acceleration is shown with no decimals; it follows the same compare-then-write steps as
		/// update_spd.
		/// </summary>
		unsafe public void update_acc()
		{
			if ((param_item_acc.Visibility == Visibility.Visible) != info.flg_acc)
			{
				if (info.flg_acc)
				{
					param_item_acc.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_acc.Visibility = Visibility.Hidden;
				}
			}
			if (acc != info.acc)
			{
				acc = info.acc;
				param_acc.Text = acc.ToString("f0");
			}
		}
		/// <summary>
		/// Deceleration follows the same steps as update_acc, also with no decimals.
		/// </summary>
		unsafe public void update_dec()
		{
			if ((param_item_dec.Visibility == Visibility.Visible) != info.flg_dec)
			{
				if (info.flg_dec)
				{
					param_item_dec.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_dec.Visibility = Visibility.Hidden;
				}
			}
			if (dec != info.dec)
			{
				dec = info.dec;
				param_dec.Text = dec.ToString("f0");
			}
		}
		/// <summary>
		/// A device refresh shows current values with one decimal ("f1"), while change_cra rewrites
		/// the box with two. So 1.46 reads "1.5" after a refresh but "1.46" after the user commits
		/// it.
		/// </summary>
		unsafe public void update_cra()
		{
			if ((param_item_cra.Visibility == Visibility.Visible) != info.flg_cra)
			{
				if (info.flg_cra)
				{
					param_item_cra.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_cra.Visibility = Visibility.Hidden;
				}
			}
			if (cra != info.cra)
			{
				cra = info.cra;
				param_cra.Text = cra.ToString("f1");
			}
		}
		/// <summary>
		/// Same one-decimal refresh for the second current limit; change_crn writes two decimals.
		/// </summary>
		unsafe public void update_crn()
		{
			if ((param_item_crn.Visibility == Visibility.Visible) != info.flg_crn)
			{
				if (info.flg_crn)
				{
					param_item_crn.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_crn.Visibility = Visibility.Hidden;
				}
			}
			if (crn != info.crn)
			{
				crn = info.crn;
				param_crn.Text = crn.ToString("f1");
			}
		}
		/// <summary>
		/// Same one-decimal refresh for the heavy-load current; change_crh writes two decimals.
		/// </summary>
		unsafe public void update_crh()
		{
			if ((param_item_crh.Visibility == Visibility.Visible) != info.flg_crh)
			{
				if (info.flg_crh)
				{
					param_item_crh.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_crh.Visibility = Visibility.Hidden;
				}
			}
			if (crh != info.crh)
			{
				crh = info.crh;
				param_crh.Text = crh.ToString("f1");
			}
		}
		/// <summary>
		/// Trigger selection for switch 1's front edge. info.s1f is a list index that the handlers
		/// pack into one byte of a grouped write. The same shape repeats for each front and rear
		/// selection up to s6r.
		/// </summary>
		unsafe public void update_s1f()
		{
			if ((param_item_s1f.Visibility == Visibility.Visible) != info.flg_s1f)
			{
				if (info.flg_s1f)
				{
					param_item_s1f.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s1f.Visibility = Visibility.Hidden;
				}
			}
			if (s1f != info.s1f)
			{
				s1f = info.s1f;
				param_s1f.SelectedIndex = (int)s1f;
			}
		}
		unsafe public void update_s1r()
		{
			if ((param_item_s1r.Visibility == Visibility.Visible) != info.flg_s1r)
			{
				if (info.flg_s1r)
				{
					param_item_s1r.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s1r.Visibility = Visibility.Hidden;
				}
			}
			if (s1r != info.s1r)
			{
				s1r = info.s1r;
				param_s1r.SelectedIndex = (int)s1r;
			}
		}
		/// <summary>
		/// Switch 2's front and rear selections share object 0x2030 with switch 1, so these caches
		/// feed the packed writes made by switch 1's handlers.
		/// </summary>
		unsafe public void update_s2f()
		{
			if ((param_item_s2f.Visibility == Visibility.Visible) != info.flg_s2f)
			{
				if (info.flg_s2f)
				{
					param_item_s2f.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s2f.Visibility = Visibility.Hidden;
				}
			}
			if (s2f != info.s2f)
			{
				s2f = info.s2f;
				param_s2f.SelectedIndex = (int)s2f;
			}
		}
		unsafe public void update_s2r()
		{
			if ((param_item_s2r.Visibility == Visibility.Visible) != info.flg_s2r)
			{
				if (info.flg_s2r)
				{
					param_item_s2r.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s2r.Visibility = Visibility.Hidden;
				}
			}
			if (s2r != info.s2r)
			{
				s2r = info.s2r;
				param_s2r.SelectedIndex = (int)s2r;
			}
		}
		/// <summary>
		/// Switches 3 and 4 form the second packed group, written to 0x2031.
		/// </summary>
		unsafe public void update_s3f()
		{
			if ((param_item_s3f.Visibility == Visibility.Visible) != info.flg_s3f)
			{
				if (info.flg_s3f)
				{
					param_item_s3f.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s3f.Visibility = Visibility.Hidden;
				}
			}
			if (s3f != info.s3f)
			{
				s3f = info.s3f;
				param_s3f.SelectedIndex = (int)s3f;
			}
		}
		unsafe public void update_s3r()
		{
			if ((param_item_s3r.Visibility == Visibility.Visible) != info.flg_s3r)
			{
				if (info.flg_s3r)
				{
					param_item_s3r.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s3r.Visibility = Visibility.Hidden;
				}
			}
			if (s3r != info.s3r)
			{
				s3r = info.s3r;
				param_s3r.SelectedIndex = (int)s3r;
			}
		}
		unsafe public void update_s4f()
		{
			if ((param_item_s4f.Visibility == Visibility.Visible) != info.flg_s4f)
			{
				if (info.flg_s4f)
				{
					param_item_s4f.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s4f.Visibility = Visibility.Hidden;
				}
			}
			if (s4f != info.s4f)
			{
				s4f = info.s4f;
				param_s4f.SelectedIndex = (int)s4f;
			}
		}
		unsafe public void update_s4r()
		{
			if ((param_item_s4r.Visibility == Visibility.Visible) != info.flg_s4r)
			{
				if (info.flg_s4r)
				{
					param_item_s4r.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s4r.Visibility = Visibility.Hidden;
				}
			}
			if (s4r != info.s4r)
			{
				s4r = info.s4r;
				param_s4r.SelectedIndex = (int)s4r;
			}
		}
		/// <summary>
		/// Switches 5 and 6 form the third packed group, written to 0x2032.
		/// </summary>
		unsafe public void update_s5f()
		{
			if ((param_item_s5f.Visibility == Visibility.Visible) != info.flg_s5f)
			{
				if (info.flg_s5f)
				{
					param_item_s5f.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s5f.Visibility = Visibility.Hidden;
				}
			}
			if (s5f != info.s5f)
			{
				s5f = info.s5f;
				param_s5f.SelectedIndex = (int)s5f;
			}
		}
		unsafe public void update_s5r()
		{
			if ((param_item_s5r.Visibility == Visibility.Visible) != info.flg_s5r)
			{
				if (info.flg_s5r)
				{
					param_item_s5r.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s5r.Visibility = Visibility.Hidden;
				}
			}
			if (s5r != info.s5r)
			{
				s5r = info.s5r;
				param_s5r.SelectedIndex = (int)s5r;
			}
		}
		unsafe public void update_s6f()
		{
			if ((param_item_s6f.Visibility == Visibility.Visible) != info.flg_s6f)
			{
				if (info.flg_s6f)
				{
					param_item_s6f.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s6f.Visibility = Visibility.Hidden;
				}
			}
			if (s6f != info.s6f)
			{
				s6f = info.s6f;
				param_s6f.SelectedIndex = (int)s6f;
			}
		}
		unsafe public void update_s6r()
		{
			if ((param_item_s6r.Visibility == Visibility.Visible) != info.flg_s6r)
			{
				if (info.flg_s6r)
				{
					param_item_s6r.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s6r.Visibility = Visibility.Hidden;
				}
			}
			if (s6r != info.s6r)
			{
				s6r = info.s6r;
				param_s6r.SelectedIndex = (int)s6r;
			}
		}
		/// <summary>
		/// Also enables chkbox_s1 only when the type index is 1. This runs on every call, not only
		/// on a change, so the checkbox follows the cache even after param_s1_SelectionChanged has
		/// updated it.
		/// </summary>
		unsafe public void update_s1()
		{
			if ((param_item_s1.Visibility == Visibility.Visible) != info.flg_s1)
			{
				if (info.flg_s1)
				{
					param_item_s1.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s1.Visibility = Visibility.Hidden;
				}
			}
			if (s1 != info.s1)
			{
				s1 = info.s1;
				param_s1.SelectedIndex = (int)s1;
			}
			chkbox_s1.IsEnabled = s1 == 1;
		}
		/// <summary>
		/// Same as update_s1 for switch 2, gating chkbox_s2.
		/// </summary>
		unsafe public void update_s2()
		{
			if ((param_item_s2.Visibility == Visibility.Visible) != info.flg_s2)
			{
				if (info.flg_s2)
				{
					param_item_s2.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s2.Visibility = Visibility.Hidden;
				}
			}
			if (s2 != info.s2)
			{
				s2 = info.s2;
				param_s2.SelectedIndex = (int)s2;
			}
			chkbox_s2.IsEnabled = s2 == 1;
		}
		unsafe public void update_s3()
		{
			if ((param_item_s3.Visibility == Visibility.Visible) != info.flg_s3)
			{
				if (info.flg_s3)
				{
					param_item_s3.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s3.Visibility = Visibility.Hidden;
				}
			}
			if (s3 != info.s3)
			{
				s3 = info.s3;
				param_s3.SelectedIndex = (int)s3;
			}
			chkbox_s3.IsEnabled = s3 == 1;
		}
		unsafe public void update_s4()
		{
			if ((param_item_s4.Visibility == Visibility.Visible) != info.flg_s4)
			{
				if (info.flg_s4)
				{
					param_item_s4.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s4.Visibility = Visibility.Hidden;
				}
			}
			if (s4 != info.s4)
			{
				s4 = info.s4;
				param_s4.SelectedIndex = (int)s4;
			}
			chkbox_s4.IsEnabled = s4 == 1;
		}
		unsafe public void update_s5()
		{
			if ((param_item_s5.Visibility == Visibility.Visible) != info.flg_s5)
			{
				if (info.flg_s5)
				{
					param_item_s5.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s5.Visibility = Visibility.Hidden;
				}
			}
			if (s5 != info.s5)
			{
				s5 = info.s5;
				param_s5.SelectedIndex = (int)s5;
			}
			chkbox_s5.IsEnabled = s5 == 1;
		}
		unsafe public void update_s6()
		{
			if ((param_item_s6.Visibility == Visibility.Visible) != info.flg_s6)
			{
				if (info.flg_s6)
				{
					param_item_s6.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_s6.Visibility = Visibility.Hidden;
				}
			}
			if (s6 != info.s6)
			{
				s6 = info.s6;
				param_s6.SelectedIndex = (int)s6;
			}
			chkbox_s6.IsEnabled = s6 == 1;
		}
		/// <summary>
		/// Derives which pull-up/down checkboxes exist, writing both masks into info on every call
		/// before reading them. snr_valid bits decide visibility and snr_o_valid bits decide
		/// enabling, with bit 0 for switch 1 up to bit 5 for switch 6. v_nmos '1' gives 0x3C for
		/// both, so switches 3 to 6 are shown and enabled and 1 and 2 are hidden. CUR_MAX 1.0 gives
		/// 0x03, only switches 1 and 2. Any other drive shows all six (0x3F) but enables only 3 to
		/// 6 (0x3C).
		/// </summary>
		unsafe public void update_pud()
		{
			if ((param_item_pud.Visibility == Visibility.Visible) != info.flg_pud)
			{
				if (info.flg_pud)
				{
					param_item_pud.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_pud.Visibility = Visibility.Hidden;
				}
			}
			//update valid pin
			if (info.v_nmos=='1')
			{
				info.snr_o_valid = 0x3C;
				info.snr_valid = 0x3C;
			}
			else if (info.CUR_MAX==1.0f)
			{
				info.snr_o_valid = 0x03;
				info.snr_valid = 0x03;
			}
			else
			{
				info.snr_o_valid = 0x3C;
				info.snr_valid = 0x3F;
			}

			// For each switch, visibility and enabling are never changed in the same call. When
			// visibility disagrees, only Visibility is set; IsEnabled is brought in line on a
			// later pass once the two agree. Nothing here runs while the pud row itself is hidden.
			if (param_item_pud.Visibility == Visibility.Visible)
			{
				if (((info.snr_valid & 0x01) == 0x01) != (chkbox_pud_s1.Visibility == Visibility.Visible))
				{
					if ((info.snr_valid & 0x01) == 0x01)
					{
						chkbox_pud_s1.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						chkbox_pud_s1.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				else
				{
					if (((info.snr_o_valid & 0x01) == 0x01) != chkbox_pud_s1.IsEnabled)
					{
						if ((info.snr_o_valid & 0x01) == 0x01)
						{
							chkbox_pud_s1.IsEnabled = true;
						}
						else
						{
							chkbox_pud_s1.IsEnabled = false;
						}
					}
				}
				if (((info.snr_valid & 0x02) == 0x02) != (chkbox_pud_s2.Visibility == Visibility.Visible))
				{
					if ((info.snr_valid & 0x02) == 0x02)
					{
						chkbox_pud_s2.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						chkbox_pud_s2.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				else
				{
					if (((info.snr_o_valid & 0x02) == 0x02) != chkbox_pud_s2.IsEnabled)
					{
						if ((info.snr_o_valid & 0x02) == 0x02)
						{
							chkbox_pud_s2.IsEnabled = true;
						}
						else
						{
							chkbox_pud_s2.IsEnabled = false;
						}
					}
				}
				if (((info.snr_valid & 0x04) == 0x04) != (chkbox_pud_s3.Visibility == Visibility.Visible))
				{
					if ((info.snr_valid & 0x04) == 0x04)
					{
						chkbox_pud_s3.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						chkbox_pud_s3.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				else
				{
					if (((info.snr_o_valid & 0x04) == 0x04) != chkbox_pud_s3.IsEnabled)
					{
						if ((info.snr_o_valid & 0x04) == 0x04)
						{
							chkbox_pud_s3.IsEnabled = true;
						}
						else
						{
							chkbox_pud_s3.IsEnabled = false;
						}
					}
				}
				if (((info.snr_valid & 0x08) == 0x08) != (chkbox_pud_s4.Visibility == Visibility.Visible))
				{
					if ((info.snr_valid & 0x08) == 0x08)
					{
						chkbox_pud_s4.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						chkbox_pud_s4.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				else
				{
					if (((info.snr_o_valid & 0x08) == 0x08) != chkbox_pud_s4.IsEnabled)
					{
						if ((info.snr_o_valid & 0x08) == 0x08)
						{
							chkbox_pud_s4.IsEnabled = true;
						}
						else
						{
							chkbox_pud_s4.IsEnabled = false;
						}
					}
				}
				if (((info.snr_valid & 0x10) == 0x10) != (chkbox_pud_s5.Visibility == Visibility.Visible))
				{
					if ((info.snr_valid & 0x10) == 0x10)
					{
						chkbox_pud_s5.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						chkbox_pud_s5.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				else
				{
					if (((info.snr_o_valid & 0x10) == 0x10) != chkbox_pud_s5.IsEnabled)
					{
						if ((info.snr_o_valid & 0x10) == 0x10)
						{
							chkbox_pud_s5.IsEnabled = true;
						}
						else
						{
							chkbox_pud_s5.IsEnabled = false;
						}
					}
				}
				if (((info.snr_valid & 0x20) == 0x20) != (chkbox_pud_s6.Visibility == Visibility.Visible))
				{
					if ((info.snr_valid & 0x20) == 0x20)
					{
						chkbox_pud_s6.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						chkbox_pud_s6.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				else
				{
					if (((info.snr_o_valid & 0x20) == 0x20) != chkbox_pud_s6.IsEnabled)
					{
						if ((info.snr_o_valid & 0x20) == 0x20)
						{
							chkbox_pud_s6.IsEnabled = true;
						}
						else
						{
							chkbox_pud_s6.IsEnabled = false;
						}
					}
				}
			}
			// Checkbox states follow the pud bits, so pud 0x05 checks switches 1 and 3. The cache
			// is updated first. Each IsChecked change fires a Checked or Unchecked handler, which
			// calls change_pud with info.pud plus or minus that bit. Since info.pud already holds
			// the bit, the result equals info.pud and nothing is sent.
			if (pud != info.pud)
			{
				pud = info.pud;
				if( (pud&0x01)==0x00 )
				{
					chkbox_pud_s1.IsChecked = false;
				}
				else
				{
					chkbox_pud_s1.IsChecked = true;
				}
				if ((pud & 0x02) == 0x00)
				{
					chkbox_pud_s2.IsChecked = false;
				}
				else
				{
					chkbox_pud_s2.IsChecked = true;
				}
				if ((pud & 0x04) == 0x00)
				{
					chkbox_pud_s3.IsChecked = false;
				}
				else
				{
					chkbox_pud_s3.IsChecked = true;
				}
				if ((pud & 0x08) == 0x00)
				{
					chkbox_pud_s4.IsChecked = false;
				}
				else
				{
					chkbox_pud_s4.IsChecked = true;
				}
				if ((pud & 0x10) == 0x00)
				{
					chkbox_pud_s5.IsChecked = false;
				}
				else
				{
					chkbox_pud_s5.IsChecked = true;
				}
				if ((pud & 0x20) == 0x00)
				{
					chkbox_pud_s6.IsChecked = false;
				}
				else
				{
					chkbox_pud_s6.IsChecked = true;
				}
			}
		}
		/// <summary>
		/// The negative software limit is shown as a plain signed integer; change_sml writes it
		/// back to 0x2036.
		/// </summary>
		unsafe public void update_sml()
		{
			if ((param_item_sml.Visibility == Visibility.Visible) != info.flg_sml)
			{
				if (info.flg_sml)
				{
					param_item_sml.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_sml.Visibility = Visibility.Hidden;
				}
			}
			if (sml != info.sml)
			{
				sml = info.sml;
				param_sml.Text = sml.ToString("d");
			}
		}
		/// <summary>
		/// The positive software limit follows the same steps; change_spl writes it to 0x2037.
		/// </summary>
		unsafe public void update_spl ()
		{
			if ((param_item_spl.Visibility == Visibility.Visible) != info.flg_spl)
			{
				if (info.flg_spl)
				{
					param_item_spl.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_spl.Visibility = Visibility.Hidden;
				}
			}
			if (spl != info.spl)
			{
				spl = info.spl;
				param_spl.Text = spl.ToString("d");
			}
		}
		/// <summary>
		/// The list index is written directly as one byte to 0x2039 by param_pae_SelectionChanged.
		/// </summary>
		unsafe public void update_pae()
		{
			if ((param_item_pae.Visibility == Visibility.Visible) != info.flg_pae)
			{
				if (info.flg_pae)
				{
					param_item_pae.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_pae.Visibility = Visibility.Hidden;
				}
			}
			if (pae != info.pae)
			{
				pae = info.pae;
				param_pae.SelectedIndex = (int)pae;
			}
		}
		/// <summary>
		/// Zero-mode list index. Which of items 5 and 6 can be picked depends on update_vsmd_type.
		/// </summary>
		unsafe public void update_zmd()
		{
			if ((param_item_zmd.Visibility == Visibility.Visible) != info.flg_zmd)
			{
				if (info.flg_zmd)
				{
					param_item_zmd.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_zmd.Visibility = Visibility.Hidden;
				}
			}
			if (zmd != info.zmd)
			{
				zmd = info.zmd;
				param_zmd.SelectedIndex = (int)zmd;
			}
		}
		unsafe public void update_zar()
		{
			if ((param_item_zar.Visibility == Visibility.Visible) != info.flg_zar)
			{
				if (info.flg_zar)
				{
					param_item_zar.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_zar.Visibility = Visibility.Hidden;
				}
			}
			if (zar != info.zar)
			{
				zar = info.zar;
				param_zar.SelectedIndex = (int)zar;
			}
		}
		unsafe public void update_osv()
		{
			if ((param_item_osv.Visibility == Visibility.Visible) != info.flg_osv)
			{
				if (info.flg_osv)
				{
					param_item_osv.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_osv.Visibility = Visibility.Hidden;
				}
			}
			if (osv != info.osv)
			{
				osv = info.osv;
				param_osv.SelectedIndex = (int)osv;
			}
		}
		/// <summary>
		/// List index, written as one byte to 0x2043 when the selection changes.
		/// </summary>
		unsafe public void update_snr()
		{
			if ((param_item_snr.Visibility == Visibility.Visible) != info.flg_snr)
			{
				if (info.flg_snr)
				{
					param_item_snr.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_snr.Visibility = Visibility.Hidden;
				}
			}
			if (snr != info.snr)
			{
				snr = info.snr;
				param_snr.SelectedIndex = (int)snr;
			}
		}
		/// <summary>
		/// Zero seek speed, shown without decimals like the target speed, and bounded the same way
		/// in change_zsd.
		/// </summary>
		unsafe public void update_zsd()
		{
			if ((param_item_zsd.Visibility == Visibility.Visible) != info.flg_zsd)
			{
				if (info.flg_zsd)
				{
					param_item_zsd.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_zsd.Visibility = Visibility.Hidden;
				}
			}
			if (zsd != info.zsd)
			{
				zsd = info.zsd;
				param_zsd.Text = zsd.ToString("f0");
			}
		}
		unsafe public void update_zsp()
		{
			if ((param_item_zsp.Visibility == Visibility.Visible) != info.flg_zsp)
			{
				if (info.flg_zsp)
				{
					param_item_zsp.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_zsp.Visibility = Visibility.Hidden;
				}
			}
			if (zsp != info.zsp)
			{
				zsp = info.zsp;
				param_zsp.Text = zsp.ToString("d");
			}
		}
		/// <summary>
		/// Zero current is shown with two decimals, the same format change_zcr writes, so refresh
		/// and commit look alike.
		/// </summary>
		unsafe public void update_zcr()
		{
			if ((param_item_zcr.Visibility == Visibility.Visible) != info.flg_zcr)
			{
				if (info.flg_zcr)
				{
					param_item_zcr.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_zcr.Visibility = Visibility.Hidden;
				}
			}
			if (zcr != info.zcr)
			{
				zcr = info.zcr;
				param_zcr.Text = zcr.ToString("f2");
			}
		}
		/// <summary>
		/// Integer text, committed by change_sds as one byte in the range 0 to 100.
		/// </summary>
		unsafe public void update_sds()
		{
			if ((param_item_sds.Visibility == Visibility.Visible) != info.flg_sds)
			{
				if (info.flg_sds)
				{
					param_item_sds.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_sds.Visibility = Visibility.Hidden;
				}
			}
			if (sds != info.sds)
			{
				sds = info.sds;
				param_sds.Text = sds.ToString("d");
			}
		}
		/// <summary>
		/// msr, msv, psr and psv are four list indexes sent together as one packed word to 0x2034.
		/// Each one's cache must be current for the others' handlers.
		/// </summary>
		unsafe public void update_msr()
		{
			if ((param_item_msr.Visibility == Visibility.Visible) != info.flg_msr)
			{
				if (info.flg_msr)
				{
					param_item_msr.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_msr.Visibility = Visibility.Hidden;
				}
			}
			if (msr != info.msr)
			{
				msr = info.msr;
				param_msr.SelectedIndex = (int)msr;
			}
		}
		unsafe public void update_msv()
		{
			if ((param_item_msv.Visibility == Visibility.Visible) != info.flg_msv)
			{
				if (info.flg_msv)
				{
					param_item_msv.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_msv.Visibility = Visibility.Hidden;
				}
			}
			if (msv != info.msv)
			{
				msv = info.msv;
				param_msv.SelectedIndex = (int)msv;
			}
		}
		unsafe public void update_psr()
		{
			if ((param_item_psr.Visibility == Visibility.Visible) != info.flg_psr)
			{
				if (info.flg_psr)
				{
					param_item_psr.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_psr.Visibility = Visibility.Hidden;
				}
			}
			if (psr != info.psr)
			{
				psr = info.psr;
				param_psr.SelectedIndex = (int)psr;
			}
		}
		unsafe public void update_psv()
		{
			if ((param_item_psv.Visibility == Visibility.Visible) != info.flg_psv)
			{
				if (info.flg_psv)
				{
					param_item_psv.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_psv.Visibility = Visibility.Hidden;
				}
			}
			if (psv != info.psv)
			{
				psv = info.psv;
				param_psv.SelectedIndex = (int)psv;
			}
		}
		/// <summary>
		/// Encoder mode list index, written as one byte to 0x2050.
		/// </summary>
		unsafe public void update_emod()
		{
			if ((param_item_emod.Visibility == Visibility.Visible) != info.flg_emod)
			{
				if (info.flg_emod)
				{
					param_item_emod.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_emod.Visibility = Visibility.Hidden;
				}
			}
			if (emod != info.emod)
			{
				emod = info.emod;
				param_emod.SelectedIndex = (int)emod;
			}
		}
		/// <summary>
		/// Line count shown as an unsigned integer; change_elns accepts 10 to 10000 and sends two
		/// bytes.
		/// </summary>
		unsafe public void update_elns()
		{
			if ((param_item_elns.Visibility == Visibility.Visible) != info.flg_elns)
			{
				if (info.flg_elns)
				{
					param_item_elns.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_elns.Visibility = Visibility.Hidden;
				}
			}
			if (elns != info.elns)
			{
				elns = info.elns;
				param_elns.Text = elns.ToString("d");
			}
		}
		unsafe public void update_estp()
		{
			if ((param_item_estp.Visibility == Visibility.Visible) != info.flg_estp)
			{
				if (info.flg_estp)
				{
					param_item_estp.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_estp.Visibility = Visibility.Hidden;
				}
			}
			if (estp != info.estp)
			{
				estp = info.estp;
				param_estp.Text = estp.ToString("d");
			}
		}
		unsafe public void update_erty()
		{
			if ((param_item_erty.Visibility == Visibility.Visible) != info.flg_erty)
			{
				if (info.flg_erty)
				{
					param_item_erty.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_erty.Visibility = Visibility.Hidden;
				}
			}
			if (erty != info.erty)
			{
				erty = info.erty;
				param_erty.Text = erty.ToString("d");
			}
		}
		unsafe public void update_ez()
		{
			if ((param_item_ez.Visibility == Visibility.Visible) != info.flg_ez)
			{
				if (info.flg_ez)
				{
					param_item_ez.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_ez.Visibility = Visibility.Hidden;
				}
			}
			// Although a list-like setting, this one is shown in a text box and committed by
			// change_ez.
			if (ez != info.ez)
			{
				ez = info.ez;
				param_ez.Text = ez.ToString("d");
			}
		}
		unsafe public void update_edir()
		{
			if ((param_item_edir.Visibility == Visibility.Visible) != info.flg_edir)
			{
				if (info.flg_edir)
				{
					param_item_edir.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_edir.Visibility = Visibility.Hidden;
				}
			}
			if (edir != info.edir)
			{
				edir = info.edir;
				param_edir.SelectedIndex = (int)edir;
			}
		}
		unsafe public void update_ewr()
		{
			if ((param_item_ewr.Visibility == Visibility.Visible) != info.flg_ewr)
			{
				if (info.flg_ewr)
				{
					param_item_ewr.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_ewr.Visibility = Visibility.Hidden;
				}
			}
			if (ewr != info.ewr)
			{
				ewr = info.ewr;
				param_ewr.SelectedIndex = (int)ewr;
			}
		}
		/// <summary>
		/// The "f" format uses the current culture's default number of decimals, while
		/// change_eratio always writes two.
		/// </summary>
		unsafe public void update_eratio()
		{
			if ((param_item_eratio.Visibility == Visibility.Visible) != info.flg_eratio)
			{
				if (info.flg_eratio)
				{
					param_item_eratio.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_eratio.Visibility = Visibility.Hidden;
				}
			}
			if (eratio != info.eratio)
			{
				eratio = info.eratio;
				param_eratio.Text = eratio.ToString("f");
			}
		}
		unsafe public void update_esds()
		{
			if ((param_item_esds.Visibility == Visibility.Visible) != info.flg_esds)
			{
				if (info.flg_esds)
				{
					param_item_esds.Visibility = Visibility.Visible;
				}
				else
				{
					param_item_esds.Visibility = Visibility.Hidden;
				}
			}
			if (esds != info.esds)
			{
				esds = info.esds;
				param_esds.Text = esds.ToString("f");
			}
		}
		/// <summary>
		/// Live readings, refreshed on every visible update with the same compare-before-write step
		/// as the parameters.
		/// </summary>
		private float curSpd = 0;
		private Int32 curPos = 0;
		private UInt32 status = 0;
		/// <summary>
		/// Brushes shared by all status indicators. flag_color_wrong marks the fault-type bits when
		/// set, flag_color_enable marks the other set bits, and flag_color_disable marks any
		/// cleared bit.
		/// </summary>
		private SolidColorBrush flag_color_wrong = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF700000"));
		private SolidColorBrush flag_color_disable = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD0D0D0"));
		private SolidColorBrush flag_color_enable = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF007000"));

		unsafe public void update_cur_spd()
		{
			if (curSpd != info.curSpd)
			{
				curSpd = info.curSpd;
				vsmd_speed.Text = curSpd.ToString("f0");
			}
		}
		unsafe public void update_cur_pos()
		{
			if (curPos != info.curPos)
			{
				curPos = info.curPos;
				vsmd_position.Text = curPos.ToString("d");
			}
		}
		/// <summary>
		/// Repaints only the indicators whose bit differs between the previous status and
		/// info.status. The new word is stored last, so every test compares against the previous
		/// value. Example: previous 0x0011 and new 0x0050 repaint s1 as disabled, leave pos
		/// unchanged, and paint flt with the wrong brush. Bits without a test, such as 0x8000, have
		/// no indicator.
		/// </summary>
		unsafe public void update_status()
		{
			if (status != info.status)
			{
				if ((status & 0x0001) != (info.status & 0x0001))
				{
					if ((info.status & 0x0001) == 0x0001)
					{
						vsmd_flag_s1.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_s1.Background = flag_color_disable;
					}
				}
				if ((status & 0x0002) != (info.status & 0x0002))
				{
					if ((info.status & 0x0002) == 0x0002)
					{
						vsmd_flag_s2.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_s2.Background = flag_color_disable;
					}
				}
				if ((status & 0x0004) != (info.status & 0x0004))
				{
					if ((info.status & 0x0004) == 0x0004)
					{
						vsmd_flag_s3.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_s3.Background = flag_color_disable;
					}
				}
				if ((status & 0x0008) != (info.status & 0x0008))
				{
					if ((info.status & 0x0008) == 0x0008)
					{
						vsmd_flag_s4.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_s4.Background = flag_color_disable;
					}
				}
				if ((status & 0x0010) != (info.status & 0x0010))
				{
					if ((info.status & 0x0010) == 0x0010)
					{
						vsmd_flag_pos.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_pos.Background = flag_color_disable;
					}
				}
				if ((status & 0x0020) != (info.status & 0x0020))
				{
					if ((info.status & 0x0020) == 0x0020)
					{
						vsmd_flag_spd.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_spd.Background = flag_color_disable;
					}
				}
				// Bits 0x0040, 0x0200, 0x0400 and 0x1000000 use the wrong brush when set; every
				// other tested bit uses the enable brush.
				if ((status & 0x0040) != (info.status & 0x0040))
				{
					if ((info.status & 0x0040) == 0x0040)
					{
						vsmd_flag_flt.Background = flag_color_wrong;
					}
					else
					{
						vsmd_flag_flt.Background = flag_color_disable;
					}
				}
				if ((status & 0x0080) != (info.status & 0x0080))
				{
					if ((info.status & 0x0080) == 0x0080)
					{
						vsmd_flag_org.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_org.Background = flag_color_disable;
					}
				}
				if ((status & 0x0100) != (info.status & 0x0100))
				{
					if ((info.status & 0x0100) == 0x0100)
					{
						vsmd_flag_stp.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_stp.Background = flag_color_disable;
					}
				}
				if ((status & 0x0200) != (info.status & 0x0200))
				{
					if ((info.status & 0x0200) == 0x0200)
					{
						vsmd_flag_wrg_cmd.Background = flag_color_wrong;
					}
					else
					{
						vsmd_flag_wrg_cmd.Background = flag_color_disable;
					}
				}
				if ((status & 0x0400) != (info.status & 0x0400))
				{
					if ((info.status & 0x0400) == 0x0400)
					{
						vsmd_flag_flash_err.Background = flag_color_wrong;
					}
					else
					{
						vsmd_flag_flash_err.Background = flag_color_disable;
					}
				}
				if ((status & 0x0800) != (info.status & 0x0800))
				{
					if ((info.status & 0x0800) == 0x0800)
					{
						vsmd_flag_demo.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_demo.Background = flag_color_disable;
					}
				}
				if ((status & 0x1000) != (info.status & 0x1000))
				{
					if ((info.status & 0x1000) == 0x1000)
					{
						vsmd_flag_hs.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_hs.Background = flag_color_disable;
					}
				}
				if ((status & 0x2000) != (info.status & 0x2000))
				{
					if ((info.status & 0x2000) == 0x2000)
					{
						vsmd_flag_pwr.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_pwr.Background = flag_color_disable;
					}
				}
				if ((status & 0x4000) != (info.status & 0x4000))
				{
					if ((info.status & 0x4000) == 0x4000)
					{
						vsmd_flag_zero.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_zero.Background = flag_color_disable;
					}
				}
				// The bits for switches 5 and 6 sit above the low 16 bits, at 0x10000 and 0x20000,
				// apart from switches 1 to 4 at the bottom.
				if ((status & 0x10000) != (info.status & 0x10000))
				{
					if ((info.status & 0x10000) == 0x10000)
					{
						vsmd_flag_s5.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_s5.Background = flag_color_disable;
					}
				}
				if ((status & 0x20000) != (info.status & 0x20000))
				{
					if ((info.status & 0x20000) == 0x20000)
					{
						vsmd_flag_s6.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_s6.Background = flag_color_disable;
					}
				}
				if ((status & 0x1000000) != (info.status & 0x1000000))
				{
					if ((info.status & 0x1000000) == 0x1000000)
					{
						vsmd_flag_enc_err.Background = flag_color_wrong;
					}
					else
					{
						vsmd_flag_enc_err.Background = flag_color_disable;
					}
				}
				if ((status & 0x8000000) != (info.status & 0x8000000))
				{
					if ((info.status & 0x8000000) == 0x8000000)
					{
						vsmd_flag_act.Background = flag_color_enable;
					}
					else
					{
						vsmd_flag_act.Background = flag_color_disable;
					}
				}
				status = info.status;
			}
		}
		/// <summary>
		/// Cached target position. change_target_pos sets info.targetPos and this field together,
		/// so update_target_pos then leaves the box alone.
		/// </summary>
		private Int32 targetPos = 0;
		unsafe public void update_target_pos()
		{
			if (targetPos != info.targetPos)
			{
				targetPos = info.targetPos;
				ctrl_target_pos.Text = targetPos.ToString("d");
			}
		}
		private List<string> cmdList = new List<string>();
		/// <summary>
		/// InitializeComponent builds the XAML controls. Selection events it raises reach handlers
		/// that skip their work while info is still null.
		/// </summary>
		public vsmd_configurator()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The control starts hidden and becomes visible only through update_visible.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
				//initial some items
			this.Visibility = Visibility.Hidden;
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{

		}
		private void ctrl_target_pos_LostFocus(object sender, RoutedEventArgs e)
		{
			change_target_pos();
		}

		/// <summary>
		/// Leaving the box and pressing Enter both commit. Pressing Enter and then moving focus
		/// runs the commit twice; the second run finds info already equal and sends nothing.
		/// </summary>
		private void ctrl_target_pos_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_target_pos();
			}
		}
		/// <summary>
		/// Validates the typed position and stores it in info.targetPos without sending anything;
		/// btn_pos and btn_rmv parse the box again when clicked. Text that is not a whole number in
		/// Int32 range reverts to info.targetPos, the box is rewritten, and a message goes to the
		/// shared status line. Int32.MinValue parses but fails the -Int32.MaxValue test, so
		/// -2147483648 also reverts.
		/// </summary>
		unsafe private void change_target_pos()
		{
			int tmp_val = info.targetPos;
			string msg = null;
			try
			{
				tmp_val = Int32.Parse(ctrl_target_pos.Text);
			}
			catch
			{
				tmp_val = info.targetPos;
				msg = "error, valid position range is (-2147483647, 2147483647).";
			}
			finally
			{
				if ((tmp_val > Int32.MaxValue) || (tmp_val < -Int32.MaxValue))
				{
					tmp_val = info.targetPos;
					msg = "invalid target position, valid position range is (-2147483647, 2147483647).";
				}
				ctrl_target_pos.Text = tmp_val.ToString("d");
				if (msg != null)
				{
					vsmd_information.statusString = msg;
					vsmd_information.statusMode = 2;
				}
			}
			if (info.targetPos != tmp_val)
			{
				targetPos = info.targetPos = tmp_val;
			}
		}
		/// <summary>
		/// Publishes a message through the static status fields on vsmd_information, with
		/// statusMode 2 as used by every rejected edit here. A null message, the normal case after
		/// valid input, leaves the status untouched.
		/// </summary>
		private void show_error(string msg)
		{
			if (msg != null)
			{
				vsmd_information.statusString = msg;
				vsmd_information.statusMode = 2;
			}
		}
		/// <summary>
		/// Packs four list indexes into one 32-bit word, b0 in the lowest byte, each masked to 8
		/// bits. Example: pack_bytes(2, 1, 0, 3) = 0x03000102, sent as 02 01 00 03. Callers pass
		/// three cached values plus the new one, so each grouped object always receives all four
		/// fields together.
		/// </summary>
		private UInt32 pack_bytes(UInt32 b0, UInt32 b1, UInt32 b2, UInt32 b3)
		{
			return (b0 & 0xFF) | ((b1 & 0xFF) << 8) | ((b2 & 0xFF) << 16) | ((b3 & 0xFF) << 24);
		}
		/// <summary>
		/// Builds one byte in which bit n-1 is set when switch n's type index is odd. Only bit 0 of
		/// each index counts, so an index of 2 reads as 0. Example: (1, 0, 1, 0, 0, 1) gives 0x25.
		/// </summary>
		private Byte switch_type_mask(UInt32 t1, UInt32 t2, UInt32 t3, UInt32 t4, UInt32 t5, UInt32 t6)
		{
			return (Byte)((t1 & 0x01) | ((t2 & 0x01) << 1) | ((t3 & 0x01) << 2) | ((t4 & 0x01) << 3) | ((t5 & 0x01) << 4) | ((t6 & 0x01) << 5));
		}
		/// <summary>
		/// Same two commit triggers as the target position box; the same pairing is used by every
		/// numeric parameter box below.
		/// </summary>
		private void param_spd_LostFocus(object sender, RoutedEventArgs e)
		{
			change_spd();
		}
		private void param_spd_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_spd();
			}
		}
		/// <summary>
		/// Commit steps shared by all numeric boxes: parse, range-check, and on either failure fall
		/// back to the info value with a message. The value is sent only if it changed, then the
		/// box is rewritten and both info and the cache are set. Example: "250000" exceeds 192000,
		/// so tmp_val becomes info.spd, nothing is sent, and the old speed reappears. Parsing uses
		/// the current culture.
		/// </summary>
		private void change_spd()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_spd.Text, out tmp_val))
			{
				tmp_val = info.spd;
				msg = "error speed, valid speed range is (-192000, 192000).";
			}
			if ((tmp_val > 192000f) || (tmp_val < -192000f))
			{
				tmp_val = info.spd;
				msg = "wrong speed, valid speed range is (-192000, 192000).";
			}
			show_error(msg);
			// Comparing with info before writing keeps repeated commits of an unchanged value off
			// the bus.
			if (info.spd != tmp_val)
			{
				sdo_write(0x2023, 0, tmp_val);
			}
			param_spd.Text = tmp_val.ToString("f0");
			// Updating the cache as well as info stops the next update_spd from rewriting the box
			// the user just committed.
			spd = info.spd = tmp_val;
		}
		/// <summary>
		/// Periodic refresh entry point. Visibility, configuration state and variant are checked on
		/// every call. Live values and all parameter rows are refreshed only while the control is
		/// visible. update_s1 to update_s6 run before update_pud, and the variant step runs before
		/// any parameter row.
		/// </summary>
		public void update()
		{
			update_visible();
			update_cfg_res();
			update_vsmd_type();
			if (this.Visibility == Visibility.Visible)
			{
				update_cur_spd();
				update_cur_pos();
				update_status();
				update_target_pos();
				update_bdr();
				update_cid();
				update_mcs();
				update_spd();
				update_acc();
				update_dec();
				update_cra();
				update_crn();
				update_crh();
				update_s1f();
				update_s1r();
				update_s2f();
				update_s2r();
				update_s3f();
				update_s3r();
				update_s4f();
				update_s4r();
				update_s5f();
				update_s5r();
				update_s6f();
				update_s6r();
				update_s1();
				update_s2();
				update_s3();
				update_s4();
				update_s5();
				update_s6();
				update_pud();
				update_sml();
				update_spl();
				update_pae();
				update_zmd();
				update_zar();
				update_osv();
				update_snr();
				update_zsd();
				update_zsp();
				update_zcr();
				update_sds();
				update_msr();
				update_msv();
				update_psr();
				update_psv();
				update_emod();
				update_elns();
				update_estp();
				update_erty();
				update_ez();
				update_edir();
				update_ewr();
				update_eratio();
				update_esds();
			}
		}
		/// <summary>
		/// Drive commands are two-byte words written to object 0x2010. Across these handlers the
		/// high byte depends on the button, and the low byte carries a flag, a switch number or an
		/// output value. For example, 0x0101 here and 0x0100 from btn_off differ only in the low
		/// byte.
		/// </summary>
		private void btn_ena_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0101);
		}
		private void btn_off_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0100);
		}
		private void btn_mov_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0300);
		}
		/// <summary>
		/// Parses the box again instead of using info.targetPos and sends the value as a signed
		/// four-byte write to 0x2011. Unparseable text is caught and nothing is sent, with no
		/// message.
		/// </summary>
		private void btn_pos_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				sdo_write(0x2011, 0, Int32.Parse(ctrl_target_pos.Text));
			}
			catch
			{
			}
		}
		private void btn_stp_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0400);
		}
		private void btn_zero_start_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0901);
		}
		private void btn_zero_stop_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0900);
		}
		private void btn_org_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0200);
		}
		private void expander_ctrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}
		/// <summary>
		/// Selection handlers share this shape. The index is the value; the write happens only when
		/// it differs from info; info and the cache are set afterwards. When update_cid moves
		/// SelectedIndex, info.cid already equals it, so no SDO goes out.
		/// </summary>
		private void param_cid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_cid.SelectedIndex;
			if (info != null)
			{
				if (info.cid != tmp_val)
				{
					sdo_write(0x2020, 0, (Byte)tmp_val);
				}
				cid = info.cid = (UInt16)tmp_val;
			}
		}
		/// <summary>
		/// The microstep index is sent unchanged as one byte to 0x2022.
		/// </summary>
		private void param_mcs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_mcs.SelectedIndex;
			if (info != null)
			{
				if (info.mcs != tmp_val)
				{
					sdo_write(0x2022, 0, (Byte)tmp_val);
				}
				mcs = info.mcs = tmp_val;
			}
		}
		private void param_acc_LostFocus(object sender, RoutedEventArgs e)
		{
			change_acc();
		}
		private void param_acc_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_acc();
			}
		}
		/// <summary>
		/// Acceleration accepts 0 to 192000000 inclusive; for example -5 reverts to info.acc with a
		/// message.
		/// </summary>
		private void change_acc()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_acc.Text, out tmp_val))
			{
				tmp_val = info.acc;
				msg = "error acc, valid acc range is (0, 192000000).";
			}
			if ((tmp_val > 192000000f) || (tmp_val < 0f))
			{
				tmp_val = info.acc;
				msg = "wrong acc, valid acc range is (0, 192000000).";
			}
			show_error(msg);
			if (info.acc != tmp_val)
			{
				sdo_write(0x2024, 0, tmp_val);
			}
			param_acc.Text = tmp_val.ToString("f0");
			acc = info.acc = tmp_val;
		}
		private void param_dec_LostFocus(object sender, RoutedEventArgs e)
		{
			change_dec();
		}
		private void param_dec_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_dec();
			}
		}
		/// <summary>
		/// Deceleration uses the same range and steps as change_acc, written to 0x2025.
		/// </summary>
		private void change_dec()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_dec.Text, out tmp_val))
			{
				tmp_val = info.dec;
				msg = "error dec, valid dec range is (0, 192000000).";
			}
			if ((tmp_val > 192000000f) || (tmp_val < 0f))
			{
				tmp_val = info.dec;
				msg = "wrong dec, valid dec range is (0, 192000000).";
			}
			show_error(msg);
			if (info.dec != tmp_val)
			{
				sdo_write(0x2025, 0, tmp_val);
			}
			param_dec.Text = tmp_val.ToString("f0");
			dec = info.dec = tmp_val;
		}
		private void param_cra_LostFocus(object sender, RoutedEventArgs e)
		{
			change_cra();
		}
		private void param_cra_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_cra();
			}
		}
		/// <summary>
		/// The upper bound follows the drive's CUR_MAX. With CUR_MAX 2.5, 3.0 is rejected and 2.5
		/// itself is accepted. Two decimals are shown after a commit.
		/// </summary>
		private void change_cra()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_cra.Text, out tmp_val))
			{
				tmp_val = info.cra;
				msg = "error cra, valid cra range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			if ((tmp_val > info.CUR_MAX) || (tmp_val < 0f))
			{
				tmp_val = info.cra;
				msg = "wrong cra, valid cra range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			show_error(msg);
			if (info.cra != tmp_val)
			{
				sdo_write(0x2026, 0, tmp_val);
			}
			param_cra.Text = tmp_val.ToString("f2");
			cra = info.cra = tmp_val;
		}
		private void param_crn_LostFocus(object sender, RoutedEventArgs e)
		{
			change_crn();
		}
		private void param_crn_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_crn();
			}
		}
		/// <summary>
		/// Same CUR_MAX-bounded check as change_cra, written to 0x2027.
		/// </summary>
		private void change_crn()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_crn.Text, out tmp_val))
			{
				tmp_val = info.crn;
				msg = "error crn, valid crn range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			if ((tmp_val > info.CUR_MAX) || (tmp_val < 0f))
			{
				tmp_val = info.crn;
				msg = "wrong crn, valid crn range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			show_error(msg);
			if (info.crn != tmp_val)
			{
				sdo_write(0x2027, 0, tmp_val);
			}
			param_crn.Text = tmp_val.ToString("f2");
			crn = info.crn = tmp_val;
		}
		private void param_crh_LostFocus(object sender, RoutedEventArgs e)
		{
			change_crh();
		}
		private void param_crh_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_crh();
			}
		}
		/// <summary>
		/// Same CUR_MAX-bounded check as change_cra, written to 0x2028.
		/// </summary>
		private void change_crh()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_crh.Text, out tmp_val))
			{
				tmp_val = info.crh;
				msg = "error crh, valid crh range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			if ((tmp_val > info.CUR_MAX) || (tmp_val < 0f))
			{
				tmp_val = info.crh;
				msg = "wrong crh, valid crh range is (0, " + info.CUR_MAX.ToString("f2") + ").";
			}
			show_error(msg);
			if (info.crh != tmp_val)
			{
				sdo_write(0x2028, 0, tmp_val);
			}
			param_crh.Text = tmp_val.ToString("f2");
			crh = info.crh = tmp_val;
		}
		/// <summary>
		/// Switches 1 and 2 share object 0x2030 as one packed word in the order s1f, s1r, s2f, s2r.
		/// The sibling values come from the caches, not from the combo boxes, so the write carries
		/// whatever the caches hold for the other three fields.
		/// </summary>
		private void param_s1f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s1f.SelectedIndex;
			if (info != null)
			{
				if (info.s1f != tmp_val)
				{
					sdo_write(0x2030, 0, pack_bytes(tmp_val, s1r, s2f, s2r));
				}
				s1f = info.s1f = tmp_val;
			}
		}
		private void param_s1r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s1r.SelectedIndex;
			if (info != null)
			{
				if (info.s1r != tmp_val)
				{
					sdo_write(0x2030, 0, pack_bytes(s1f, tmp_val, s2f, s2r));
				}
				s1r = info.s1r = tmp_val;
			}
		}
		private void param_s2f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s2f.SelectedIndex;
			if (info != null)
			{
				if (info.s2f != tmp_val)
				{
					sdo_write(0x2030, 0, pack_bytes(s1f, s1r, tmp_val, s2r));
				}
				s2f = info.s2f = tmp_val;
			}
		}
		private void param_s2r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s2r.SelectedIndex;
			if (info != null)
			{
				if (info.s2r != tmp_val)
				{
					sdo_write(0x2030, 0, pack_bytes(s1f, s1r, s2f, tmp_val));
				}
				s2r = info.s2r = tmp_val;
			}
		}
		/// <summary>
		/// Switches 3 and 4 use object 0x2031 with the same field order.
		/// </summary>
		private void param_s3f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s3f.SelectedIndex;
			if (info != null)
			{
				if (info.s3f != tmp_val)
				{
					sdo_write(0x2031, 0, pack_bytes(tmp_val, s3r, s4f, s4r));
				}
				s3f = info.s3f = tmp_val;
			}
		}
		private void param_s3r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s3r.SelectedIndex;
			if (info != null)
			{
				if (info.s3r != tmp_val)
				{
					sdo_write(0x2031, 0, pack_bytes(s3f, tmp_val, s4f, s4r));
				}
				s3r = info.s3r = tmp_val;
			}
		}
		private void param_s4f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s4f.SelectedIndex;
			if (info != null)
			{
				if (info.s4f != tmp_val)
				{
					sdo_write(0x2031, 0, pack_bytes(s3f, s3r, tmp_val, s4r));
				}
				s4f = info.s4f = tmp_val;
			}
		}
		private void param_s4r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s4r.SelectedIndex;
			if (info != null)
			{
				if (info.s4r != tmp_val)
				{
					sdo_write(0x2031, 0, pack_bytes(s3f, s3r, s4f, tmp_val));
				}
				s4r = info.s4r = tmp_val;
			}
		}
		/// <summary>
		/// Switches 5 and 6 use object 0x2032 with the same field order.
		/// </summary>
		private void param_s5f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s5f.SelectedIndex;
			if (info != null)
			{
				if (info.s5f != tmp_val)
				{
					sdo_write(0x2032, 0, pack_bytes(tmp_val, s5r, s6f, s6r));
				}
				s5f = info.s5f = tmp_val;
			}
		}
		private void param_s5r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s5r.SelectedIndex;
			if (info != null)
			{
				if (info.s5r != tmp_val)
				{
					sdo_write(0x2032, 0, pack_bytes(s5f, tmp_val, s6f, s6r));
				}
				s5r = info.s5r = tmp_val;
			}
		}
		private void param_s6f_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s6f.SelectedIndex;
			if (info != null)
			{
				if (info.s6f != tmp_val)
				{
					sdo_write(0x2032, 0, pack_bytes(s5f, s5r, tmp_val, s6r));
				}
				s6f = info.s6f = tmp_val;
			}
		}
		private void param_s6r_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s6r.SelectedIndex;
			if (info != null)
			{
				if (info.s6r != tmp_val)
				{
					sdo_write(0x2032, 0, pack_bytes(s5f, s5r, s6f, tmp_val));
				}
				s6r = info.s6r = tmp_val;
			}
		}
		/// <summary>
		/// Single-byte list settings: zmd goes to 0x2040, zar to 0x2041, osv to 0x2042, snr to
		/// 0x2043 and pae to 0x2039.
		/// </summary>
		private void param_zmd_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_zmd.SelectedIndex;
			if (info != null)
			{
				if (info.zmd != tmp_val)
				{
					sdo_write(0x2040, 0, (Byte)tmp_val);
				}
				zmd = info.zmd = tmp_val;
			}
		}
		private void param_zar_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_zar.SelectedIndex;
			if (info != null)
			{
				if (info.zar != tmp_val)
				{
					sdo_write(0x2041, 0, (Byte)tmp_val);
				}
				zar = info.zar = tmp_val;
			}
		}
		private void param_osv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_osv.SelectedIndex;
			if (info != null)
			{
				if (info.osv != tmp_val)
				{
					sdo_write(0x2042, 0, (Byte)tmp_val);
				}
				osv = info.osv = tmp_val;
			}
		}
		private void param_snr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_snr.SelectedIndex;
			if (info != null)
			{
				if (info.snr != tmp_val)
				{
					sdo_write(0x2043, 0, (Byte)tmp_val);
				}
				snr = info.snr = tmp_val;
			}
		}
		private void param_pae_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_pae.SelectedIndex;
			if (info != null)
			{
				if (info.pae != tmp_val)
				{
					sdo_write(0x2039, 0, (Byte)tmp_val);
				}
				pae = info.pae = tmp_val;
			}
		}
		private void param_zsd_LostFocus(object sender, RoutedEventArgs e)
		{
			change_zsd();
		}
		private void param_zsd_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_zsd();
			}
		}
		/// <summary>
		/// Zero seek speed has the same signed 192000 bounds as the target speed and is sent as a
		/// float to 0x2044.
		/// </summary>
		private void change_zsd()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_zsd.Text, out tmp_val))
			{
				tmp_val = info.zsd;
				msg = "error zsd, valid zsd range is (-192000, 192000).";
			}
			if ((tmp_val > 192000f) || (tmp_val < -192000f))
			{
				tmp_val = info.zsd;
				msg = "wrong zsd, valid zsd range is (-192000, 192000).";
			}
			show_error(msg);
			if (info.zsd != tmp_val)
			{
				sdo_write(0x2044, 0, tmp_val);
			}
			param_zsd.Text = tmp_val.ToString("f0");
			zsd = info.zsd = tmp_val;
		}
		private void param_zsp_LostFocus(object sender, RoutedEventArgs e)
		{
			change_zsp();
		}
		private void param_zsp_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_zsp();
			}
		}
		/// <summary>
		/// Only a lower bound is tested, because Int32.TryParse already fails on anything above
		/// Int32.MaxValue. Int32.MinValue is the one parsed value that reverts.
		/// </summary>
		private void change_zsp()
		{
			Int32 tmp_val;
			string msg = null;
			if (!Int32.TryParse(param_zsp.Text, out tmp_val))
			{
				tmp_val = info.zsp;
				msg = "error zsp, valid zsp range is (-2147483647, 2147483647).";
			}
			if (tmp_val < -Int32.MaxValue)
			{
				tmp_val = info.zsp;
				msg = "wrong zsp, valid zsp range is (-2147483647, 2147483647).";
			}
			show_error(msg);
			if (info.zsp != tmp_val)
			{
				sdo_write(0x2045, 0, tmp_val);
			}
			param_zsp.Text = tmp_val.ToString("d");
			zsp = info.zsp = tmp_val;
		}
		private void param_zcr_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_zcr();
			}
		}
		private void param_zcr_LostFocus(object sender, RoutedEventArgs e)
		{
			change_zcr();
		}
		/// <summary>
		/// Accepts 0 to 8 inclusive, independent of CUR_MAX, and sends the value as a float to
		/// 0x2046.
		/// </summary>
		private void change_zcr()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_zcr.Text, out tmp_val))
			{
				tmp_val = info.zcr;
				msg = "error zcr, valid zcr range is (0, 2.5A).";
			}
			if ((tmp_val > 8f) || (tmp_val < 0f))
			{
				tmp_val = info.zcr;
				msg = "wrong zcr, valid zcr range is (0, 2.5).";
			}
			show_error(msg);
			if (info.zcr != tmp_val)
			{
				sdo_write(0x2046, 0, tmp_val);
			}
			param_zcr.Text = tmp_val.ToString("f2");
			zcr = info.zcr = tmp_val;
		}
		private void param_sds_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_sds();
			}
		}
		private void param_sds_LostFocus(object sender, RoutedEventArgs e)
		{
			change_sds();
		}
		/// <summary>
		/// The range 0 to 100 keeps the Byte cast in the write from losing anything.
		/// </summary>
		private void change_sds()
		{
			Int32 tmp_val;
			string msg = null;
			if (!Int32.TryParse(param_sds.Text, out tmp_val))
			{
				tmp_val = info.sds;
				msg = "error sds, valid sds range is (0, 100).";
			}
			if ((tmp_val > 100) || (tmp_val < 0))
			{
				tmp_val = info.sds;
				msg = "wrong sds, valid sds range is (0, 100).";
			}
			show_error(msg);
			if (info.sds != tmp_val)
			{
				sdo_write(0x2047, 0, (Byte)tmp_val);
			}
			param_sds.Text = tmp_val.ToString("d");
			sds = info.sds = tmp_val;
		}
		/// <summary>
		/// Sends command word 0x0500. The button is enabled only while info.isCfg is set, through
		/// update_cfg_res and load_parameters.
		/// </summary>
		private void btn_sav_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0500);
		}
		private void btn_cfg_Click(object sender, RoutedEventArgs e)
		{
			load_parameters();
		}
		/// <summary>
		/// Disables editing and saving, clears info.isCfg, then asks info to load the parameters.
		/// update_cfg_res turns editing back on once info.isCfg is set again.
		/// </summary>
		public void load_parameters()
		{
			expander_parameters.IsEnabled = false;
			btn_sav.IsEnabled = false;
			info.isCfg = false;
			info.load_params();
		}
		/// <summary>
		/// The list index picks an entry from bdr_values, and that table value is what is sent as
		/// four bytes to 0x2021. info.bdr and the cache keep the index. The table's 21 entries line
		/// up with list indexes 0 to 20.
		/// </summary>
		private void param_bdr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 sel = (UInt32)param_bdr.SelectedIndex;
			UInt32[] bdr_values = new UInt32[]
			{
				1843506, 1474866, 1229106, 921906, 737586, 368995, 491826,
				307539, 307523, 368946, 295218, 246066, 184626, 147762,
				123186, 61779, 74034, 37219, 33107, 24931, 37170
			};
			UInt32 tmp_val = bdr_values[(int)sel];
			if (info != null)
			{
				if (info.bdr != sel)
				{
					sdo_write(0x2021, 0, tmp_val);
				}
				bdr = info.bdr = sel;
			}
		}
		/// <summary>
		/// Checking switch n's box sends 0x0700 plus n-1, and unchecking sends 0x0600 plus n-1. The
		/// boxes are enabled only when that switch's type index is 1, as set in update_s1 to
		/// update_s6.
		/// </summary>
		private void chkbox_s1_Checked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0700);
		}
		private void chkbox_s2_Checked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0701);
		}
		private void chkbox_s3_Checked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0702);
		}
		private void chkbox_s4_Checked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0703);
		}
		private void chkbox_s5_Checked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0704);
		}
		private void chkbox_s6_Checked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0705);
		}
		private void chkbox_s1_Unchecked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0600);
		}
		private void chkbox_s2_Unchecked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0601);
		}
		private void chkbox_s3_Unchecked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0602);
		}
		private void chkbox_s4_Unchecked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0603);
		}
		private void chkbox_s5_Unchecked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0604);
		}
		private void chkbox_s6_Unchecked(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0605);
		}
		/// <summary>
		/// Any type change re-sends all six switches' type bits to 0x2033 as one byte built from
		/// the caches. For example, types 1, 0, 1, 0, 0, 1 give 0x25.
		/// </summary>
		private void param_s1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s1.SelectedIndex;
			if (info != null)
			{
				if (info.s1 != tmp_val)
				{
					sdo_write(0x2033, 0, switch_type_mask(tmp_val, s2, s3, s4, s5, s6));
				}
				s1 = info.s1 = tmp_val;
			}
		}
		private void param_s2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s2.SelectedIndex;
			if (info != null)
			{
				if (info.s2 != tmp_val)
				{
					sdo_write(0x2033, 0, switch_type_mask(s1, tmp_val, s3, s4, s5, s6));
				}
				s2 = info.s2 = tmp_val;
			}
		}
		private void param_s3_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s3.SelectedIndex;
			if (info != null)
			{
				if (info.s3 != tmp_val)
				{
					sdo_write(0x2033, 0, switch_type_mask(s1, s2, tmp_val, s4, s5, s6));
				}
				s3 = info.s3 = tmp_val;
			}
		}
		private void param_s4_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s4.SelectedIndex;
			if (info != null)
			{
				if (info.s4 != tmp_val)
				{
					sdo_write(0x2033, 0, switch_type_mask(s1, s2, s3, tmp_val, s5, s6));
				}
				s4 = info.s4 = tmp_val;
			}
		}
		private void param_s5_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s5.SelectedIndex;
			if (info != null)
			{
				if (info.s5 != tmp_val)
				{
					sdo_write(0x2033, 0, switch_type_mask(s1, s2, s3, s4, tmp_val, s6));
				}
				s5 = info.s5 = tmp_val;
			}
		}
		private void param_s6_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_s6.SelectedIndex;
			if (info != null)
			{
				if (info.s6 != tmp_val)
				{
					sdo_write(0x2033, 0, switch_type_mask(s1, s2, s3, s4, s5, tmp_val));
				}
				s6 = info.s6 = tmp_val;
			}
		}
		/// <summary>
		/// Sends the mask only when it changes, as one byte to 0x2035, and stores it in info and
		/// the cache at once. Handlers pass info.pud with one bit set or cleared; for example, 0x05
		/// with switch 2 checked becomes 0x07.
		/// </summary>
		private void change_pud(UInt32 new_pud)
		{
			if (new_pud != info.pud)
			{
				sdo_write(0x2035, 0, (Byte)new_pud);
				pud = info.pud = new_pud;
			}
		}
		private void chkbox_pud_s1_Checked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud | 0x01u);
		}
		private void chkbox_pud_s1_Unchecked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud & ~0x01u);
		}
		private void chkbox_pud_s2_Checked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud | 0x02u);
		}
		private void chkbox_pud_s2_Unchecked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud & ~0x02u);
		}
		private void chkbox_pud_s3_Checked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud | 0x04u);
		}
		private void chkbox_pud_s3_Unchecked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud & ~0x04u);
		}
		private void chkbox_pud_s4_Checked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud | 0x08u);
		}
		private void chkbox_pud_s4_Unchecked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud & ~0x08u);
		}
		private void chkbox_pud_s5_Checked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud | 0x10u);
		}
		private void chkbox_pud_s5_Unchecked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud & ~0x10u);
		}
		private void chkbox_pud_s6_Checked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud | 0x20u);
		}
		private void chkbox_pud_s6_Unchecked(object sender, RoutedEventArgs e)
		{
			change_pud(info.pud & ~0x20u);
		}
		private void param_sml_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_sml();
			}
		}
		private void param_sml_LostFocus(object sender, RoutedEventArgs e)
		{
			change_sml();
		}
		/// <summary>
		/// Same parse and single lower-bound test as change_zsp; the accepted value is sent as a
		/// signed four-byte write to 0x2036.
		/// </summary>
		private void change_sml()
		{
			Int32 tmp_val;
			string msg = null;
			if (!Int32.TryParse(param_sml.Text, out tmp_val))
			{
				tmp_val = info.sml;
				msg = "error sml, valid sml range is (-2147483647, 2147483647).";
			}
			if (tmp_val < -Int32.MaxValue)
			{
				tmp_val = info.sml;
				msg = "wrong sml, valid sml range is (-2147483647, 2147483647).";
			}
			show_error(msg);
			if (info.sml != tmp_val)
			{
				sdo_write(0x2036, 0, tmp_val);
			}
			param_sml.Text = tmp_val.ToString("d");
			sml = info.sml = tmp_val;
		}
		private void param_spl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_spl();
			}
		}
		private void param_spl_LostFocus(object sender, RoutedEventArgs e)
		{
			change_spl();
		}
		/// <summary>
		/// Same rules as change_sml, written to 0x2037.
		/// </summary>
		private void change_spl()
		{
			Int32 tmp_val;
			string msg = null;
			if (!Int32.TryParse(param_spl.Text, out tmp_val))
			{
				tmp_val = info.spl;
				msg = "error spl, valid spl range is (-2147483647, 2147483647).";
			}
			if (tmp_val < -Int32.MaxValue)
			{
				tmp_val = info.spl;
				msg = "wrong spl, valid spl range is (-2147483647, 2147483647).";
			}
			show_error(msg);
			if (info.spl != tmp_val)
			{
				sdo_write(0x2037, 0, tmp_val);
			}
			param_spl.Text = tmp_val.ToString("d");
			spl = info.spl = tmp_val;
		}
		/// <summary>
		/// Driver settings share object 0x2034 in the order msr, msv, psr, psv, with the three
		/// siblings taken from the caches.
		/// </summary>
		private void param_msr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_msr.SelectedIndex;
			if (info != null)
			{
				if (info.msr != tmp_val)
				{
					sdo_write(0x2034, 0, pack_bytes(tmp_val, msv, psr, psv));
				}
				msr = info.msr = tmp_val;
			}
		}
		private void param_msv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_msv.SelectedIndex;
			if (info != null)
			{
				if (info.msv != tmp_val)
				{
					sdo_write(0x2034, 0, pack_bytes(msr, tmp_val, psr, psv));
				}
				msv = info.msv = tmp_val;
			}
		}
		private void param_psr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_psr.SelectedIndex;
			if (info != null)
			{
				if (info.psr != tmp_val)
				{
					sdo_write(0x2034, 0, pack_bytes(msr, msv, tmp_val, psv));
				}
				psr = info.psr = tmp_val;
			}
		}
		private void param_psv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_psv.SelectedIndex;
			if (info != null)
			{
				if (info.psv != tmp_val)
				{
					sdo_write(0x2034, 0, pack_bytes(msr, msv, psr, tmp_val));
				}
				psv = info.psv = tmp_val;
			}
		}
		/// <summary>
		/// Same as btn_pos, including silently ignoring bad text, but the value goes to object
		/// 0x2012.
		/// </summary>
		private void btn_rmv_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				sdo_write(0x2012, 0, Int32.Parse(ctrl_target_pos.Text));
			}
			catch
			{
			}
		}
		private void btn_eclr_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0800);
		}
		/// <summary>
		/// Encoder settings sit at 0x2050 and up: emod at 0x2050, edir at 0x2054 and ewr at 0x2056
		/// as single bytes.
		/// </summary>
		private void param_emod_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_emod.SelectedIndex;
			if (info != null)
			{
				if (info.emod != tmp_val)
				{
					sdo_write(0x2050, 0, (Byte)tmp_val);
				}
				emod = info.emod = tmp_val;
			}
		}
		private void param_elns_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_elns();
			}
		}
		private void param_elns_LostFocus(object sender, RoutedEventArgs e)
		{
			change_elns();
		}
		/// <summary>
		/// UInt32.TryParse rejects negative text, so the test only needs 10 to 10000. That range
		/// fits the two-byte write to 0x2051.
		/// </summary>
		private void change_elns()
		{
			UInt32 tmp_val;
			string msg = null;
			if (!UInt32.TryParse(param_elns.Text, out tmp_val))
			{
				tmp_val = info.elns;
				msg = "invalid value, valid value range is (10, 10000).";
			}
			if ((tmp_val > 10000) || (tmp_val < 10))
			{
				tmp_val = info.elns;
				msg = "invalid value, valid value range is (10, 10000).";
			}
			show_error(msg);
			if (info.elns != tmp_val)
			{
				sdo_write(0x2051, 0, (UInt16)tmp_val);
			}
			param_elns.Text = tmp_val.ToString("d");
			elns = info.elns = tmp_val;
		}
		private void param_estp_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_estp();
			}
		}
		private void param_estp_LostFocus(object sender, RoutedEventArgs e)
		{
			change_estp();
		}
		/// <summary>
		/// Same range and two-byte write as change_elns, sent to 0x2052.
		/// </summary>
		private void change_estp()
		{
			UInt32 tmp_val;
			string msg = null;
			if (!UInt32.TryParse(param_estp.Text, out tmp_val))
			{
				tmp_val = info.estp;
				msg = "invalid value, valid value range is (10, 10000).";
			}
			if ((tmp_val > 10000) || (tmp_val < 10))
			{
				tmp_val = info.estp;
				msg = "invalid value, valid value range is (10, 10000).";
			}
			show_error(msg);
			if (info.estp != tmp_val)
			{
				sdo_write(0x2052, 0, (UInt16)tmp_val);
			}
			param_estp.Text = tmp_val.ToString("d");
			estp = info.estp = tmp_val;
		}
		private void param_erty_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_erty();
			}
		}
		private void param_erty_LostFocus(object sender, RoutedEventArgs e)
		{
			change_erty();
		}
		/// <summary>
		/// Accepts 0 to 100, sent as one byte to 0x2053; an unsigned type needs no lower-bound
		/// test.
		/// </summary>
		private void change_erty()
		{
			UInt32 tmp_val;
			string msg = null;
			if (!UInt32.TryParse(param_erty.Text, out tmp_val))
			{
				tmp_val = info.erty;
				msg = "invalid value, valid value range is (0, 100).";
			}
			if (tmp_val > 100)
			{
				tmp_val = info.erty;
				msg = "invalid value, valid value range is (0, 100).";
			}
			show_error(msg);
			if (info.erty != tmp_val)
			{
				sdo_write(0x2053, 0, (Byte)tmp_val);
			}
			param_erty.Text = tmp_val.ToString("d");
			erty = info.erty = tmp_val;
		}
		private void param_ez_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_ez();
			}
		}
		private void param_ez_LostFocus(object sender, RoutedEventArgs e)
		{
			change_ez();
		}
		/// <summary>
		/// Same 0 to 100 range as change_erty, written as one byte to 0x2055.
		/// </summary>
		private void change_ez()
		{
			UInt32 tmp_val;
			string msg = null;
			if (!UInt32.TryParse(param_ez.Text, out tmp_val))
			{
				tmp_val = info.ez;
				msg = "invalid value, valid value range is (0, 100).";
			}
			if (tmp_val > 100)
			{
				tmp_val = info.ez;
				msg = "invalid value, valid value range is (0, 100).";
			}
			show_error(msg);
			if (info.ez != tmp_val)
			{
				sdo_write(0x2055, 0, (Byte)tmp_val);
			}
			param_ez.Text = tmp_val.ToString("d");
			ez = info.ez = tmp_val;
		}
		private void param_edir_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_edir.SelectedIndex;
			if (info != null)
			{
				if (info.edir != tmp_val)
				{
					sdo_write(0x2054, 0, (Byte)tmp_val);
				}
				edir = info.edir = tmp_val;
			}
		}
		private void param_ewr_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UInt32 tmp_val = (UInt32)param_ewr.SelectedIndex;
			if (info != null)
			{
				if (info.ewr != tmp_val)
				{
					sdo_write(0x2056, 0, (Byte)tmp_val);
				}
				ewr = info.ewr = tmp_val;
			}
		}
		private void param_eratio_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_eratio();
			}
		}
		private void param_eratio_LostFocus(object sender, RoutedEventArgs e)
		{
			change_eratio();
		}
		/// <summary>
		/// Any positive float is accepted; zero and negative values revert. The value is sent as a
		/// float to 0x2057.
		/// </summary>
		private void change_eratio()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_eratio.Text, out tmp_val))
			{
				tmp_val = info.eratio;
				msg = "error eratio value.";
			}
			if (tmp_val <= 0f)
			{
				tmp_val = info.eratio;
				msg = "wrong eratio value.";
			}
			show_error(msg);
			if (info.eratio != tmp_val)
			{
				sdo_write(0x2057, 0, tmp_val);
			}
			param_eratio.Text = tmp_val.ToString("f2");
			eratio = info.eratio = tmp_val;
		}
		private void param_esds_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				change_esds();
			}
		}
		private void param_esds_LostFocus(object sender, RoutedEventArgs e)
		{
			change_esds();
		}
		/// <summary>
		/// Accepts 0.1 to 0.9 inclusive using float comparisons, so 0.95 reverts. The value is sent
		/// as a float to 0x2058.
		/// </summary>
		private void change_esds()
		{
			float tmp_val;
			string msg = null;
			if (!float.TryParse(param_esds.Text, out tmp_val))
			{
				tmp_val = info.esds;
				msg = "error esds value, (0.1 - 0.9)";
			}
			if ((tmp_val < 0.1f) || (tmp_val > 0.9f))
			{
				tmp_val = info.esds;
				msg = "wrong esds value, (0.1 - 0.9)";
			}
			show_error(msg);
			if (info.esds != tmp_val)
			{
				sdo_write(0x2058, 0, tmp_val);
			}
			param_esds.Text = tmp_val.ToString("f2");
			esds = info.esds = tmp_val;
		}
		private void param_s1f_QueryCursor(object sender, QueryCursorEventArgs e)
		{
		}
		/// <summary>
		/// Writes all four shake settings before the start command. Parse throws on bad text before
		/// anything is written; the click handlers catch it and send nothing. cycles_time is sent
		/// as two bytes.
		/// </summary>
		private void write_shake_params()
		{
			Int32 start_pos = Int32.Parse(tbox_spos.Text);
			Int32 end_pos = Int32.Parse(tbox_epos.Text);
			float freq = float.Parse(tbox_freq.Text);
			// UInt16.Parse limits the count to 0 to 65535; a larger number throws just like bad
			// text.
			UInt16 cycles_time = UInt16.Parse(tbox_cycles_time.Text);
			sdo_write(0x2013, 0, start_pos);
			sdo_write(0x2014, 0, end_pos);
			sdo_write(0x2015, 0, freq);
			sdo_write(0x2016, 0, cycles_time);
		}
		private void btn_shake_cycels_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				write_shake_params();
				// The start command goes out only after write_shake_params returns. 0x0A01 and
				// 0x0A02 differ only in the low byte, and btn_shake_stop sends 0x0A00.
				sdo_write(0x2010, 0, (UInt16)0x0A01);
			}
			catch
			{
				show_error("error shake value.");
			}
		}
		private void btn_shake_time_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				write_shake_params();
				sdo_write(0x2010, 0, (UInt16)0x0A02);
			}
			catch
			{
				show_error("error shake value.");
			}
		}
		private void btn_shake_stop_Click(object sender, RoutedEventArgs e)
		{
			sdo_write(0x2010, 0, (UInt16)0x0A00);
		}
		/// <summary>
		/// The output value is added to the command word, so with Byte values it stays within the
		/// low byte. Commands 0x0B-0x0D drive NMOS1-3 and 0x0E-0x10 set SV1-3. Text outside 0-255
		/// sends nothing.
		/// </summary>
		private void btn_nmos1_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Byte value = Byte.Parse(nmos1_value.Text);
				sdo_write(0x2010, 0, (UInt16)(0x0B00 + value));
			}
			catch
			{
				show_error("error output value, (0 - 255)");
			}
		}
		/// <summary>
		/// Reads nmos1_value, the same box as btn_nmos1; for example 100 gives command word 0x0E64.
		/// </summary>
		private void btn_sv1_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Byte value = Byte.Parse(nmos1_value.Text);
				sdo_write(0x2010, 0, (UInt16)(0x0E00 + value));
			}
			catch
			{
				show_error("error output value, (0 - 255)");
			}
		}
		/// <summary>
		/// Value 255 gives 0x0CFF, the highest word this button can send.
		/// </summary>
		private void btn_nmos2_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Byte value = Byte.Parse(nmos2_value.Text);
				sdo_write(0x2010, 0, (UInt16)(0x0C00 + value));
			}
			catch
			{
				show_error("error output value, (0 - 255)");
			}
		}
		private void btn_sv2_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Byte value = Byte.Parse(nmos2_value.Text);
				sdo_write(0x2010, 0, (UInt16)(0x0F00 + value));
			}
			catch
			{
				show_error("error output value, (0 - 255)");
			}
		}
		private void btn_nmos3_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Byte value = Byte.Parse(nmos3_value.Text);
				sdo_write(0x2010, 0, (UInt16)(0x0D00 + value));
			}
			catch
			{
				show_error("error output value, (0 - 255)");
			}
		}
		private void btn_sv3_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Byte value = Byte.Parse(nmos3_value.Text);
				// Adds the value to 0x1000, so for example 7 becomes 0x1007.
				sdo_write(0x2010, 0, (UInt16)(0x1000 + value));
			}
			catch
			{
				show_error("error output value, (0 - 255)");
			}
		}
	}
}
