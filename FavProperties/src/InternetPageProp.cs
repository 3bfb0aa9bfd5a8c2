/*
 * Edits the watch settings of one tree node whose Tag holds FavTreeNodeData with
 * InternetShortcutData, working on a clone so Cancel changes nothing. The constructor copies the
 * clone's schedule and alert fields into radio buttons, combos and checkboxes. OnScheduleChanged
 * keeps enabled only the combo of the chosen schedule and, when mail is ticked, the address box.
 * OnOk copies the controls back into the clone, saves it under the node's path and puts it into
 * the node's Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FavCommonData;

namespace FavProperties
{
	/// <summary>
	/// The tracking settings of one page: when it is checked and how a change is announced. The
	/// dialog edits a copy; OK saves the copy as the page's properties and turns tracking on.
	/// </summary>
	public class InternetPageProp : Form
	{
		private TreeNode m_Node;
		private InternetShortcutData m_Data;

		private RadioButton WeeklyRadio = new RadioButton();
		private RadioButton DailyRadio = new RadioButton();
		private RadioButton PeriodicallyRadio = new RadioButton();
		private ComboBox WeeklyDayCombo = new ComboBox();
		private ComboBox DailyTimeCombo = new ComboBox();
		private ComboBox PeriodCombo = new ComboBox();
		private CheckBox AlertTosterCheck = new CheckBox();
		private CheckBox AlertMailCheck = new CheckBox();
		private TextBox AlertMailAddressBox = new TextBox();
		private Button OkBtn = new Button();
		private Button CancelBtn = new Button();

		public InternetPageProp(TreeNode Node)
		{
			m_Node = Node;
			FavTreeNodeData Store = Node.Tag as FavTreeNodeData;
			// The node must carry FavTreeNodeData with InternetShortcutData as SpecificData;
			// otherwise this line throws a NullReferenceException.
			m_Data = (Store.SpecificData as InternetShortcutData).Clone();
			InitializeComponent();

			WeeklyRadio.Checked = m_Data.Scheduling.WatchSchedulingType == WatchSchedulingTypes.Weekly;
			DailyRadio.Checked = m_Data.Scheduling.WatchSchedulingType == WatchSchedulingTypes.Daily;
			PeriodicallyRadio.Checked = m_Data.Scheduling.WatchSchedulingType == WatchSchedulingTypes.Periodically;
			// The enum value is used directly as the combo index, which matches the item order
			// from Enum.GetNames only while each enum's values run 0, 1, 2 without gaps.
			WeeklyDayCombo.SelectedIndex = (int)m_Data.Scheduling.WeeklyDay;
			DailyTimeCombo.SelectedIndex = (int)m_Data.Scheduling.DailyTime;
			PeriodCombo.SelectedIndex = (int)m_Data.Scheduling.PeriodicallyPeriod;
			AlertTosterCheck.Checked = m_Data.AlertToster;
			AlertMailCheck.Checked = m_Data.AlertMail;
			AlertMailAddressBox.Text = m_Data.AlertMailAddress;
			// Called once by hand because CheckedChanged fires only for controls whose state
			// actually changed above, such as a mail box that stays unticked.
			OnScheduleChanged(null, null);
		}

		/// <summary>
		/// Enum names such as _13_30 or _2_hours shown as "13:30" and "2 hours".
		/// </summary>
		private static object[] EnumTexts(Type EnumType, string Joiner)
		{
			string[] Names = Enum.GetNames(EnumType);
			// Trim('_') removes only the leading and trailing underscores and the inner ones
			// become Joiner; the items keep the order of Enum.GetNames, which the index mapping
			// relies on.
			return Array.ConvertAll(Names, Name => (object)Name.Trim('_').Replace("_", Joiner));
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			GroupBox ScheduleGroup = new GroupBox();
			ScheduleGroup.Text = "Check the page";
			ScheduleGroup.Location = new Point(8, 8);
			ScheduleGroup.Size = new Size(284, 110);
			WeeklyRadio.Text = "Weekly on";
			DailyRadio.Text = "Daily at";
			PeriodicallyRadio.Text = "Every";
			RadioButton[] Radios = { WeeklyRadio, DailyRadio, PeriodicallyRadio };
			ComboBox[] Combos = { WeeklyDayCombo, DailyTimeCombo, PeriodCombo };
			WeeklyDayCombo.Items.AddRange(Enum.GetNames(typeof(WeeklyDays)));
			DailyTimeCombo.Items.AddRange(EnumTexts(typeof(DailyTimes), ":"));
			PeriodCombo.Items.AddRange(EnumTexts(typeof(PeriodicallyPeriods), " "));
			for (int i = 0; i < 3; i++)
			{
				Radios[i].Location = new Point(12, 22 + i * 28);
				Radios[i].Size = new Size(110, 22);
				Radios[i].CheckedChanged += new EventHandler(OnScheduleChanged);
				Combos[i].DropDownStyle = ComboBoxStyle.DropDownList;
				Combos[i].Location = new Point(130, 22 + i * 28);
				Combos[i].Size = new Size(140, 22);
				ScheduleGroup.Controls.Add(Radios[i]);
				ScheduleGroup.Controls.Add(Combos[i]);
			}

			GroupBox AlertGroup = new GroupBox();
			AlertGroup.Text = "When the page changes";
			AlertGroup.Location = new Point(8, 124);
			AlertGroup.Size = new Size(284, 98);
			AlertTosterCheck.Text = "Show a pop-up alert";
			AlertTosterCheck.Location = new Point(12, 22);
			AlertTosterCheck.Size = new Size(260, 22);
			AlertMailCheck.Text = "Send a mail to";
			AlertMailCheck.Location = new Point(12, 46);
			AlertMailCheck.Size = new Size(260, 22);
			AlertMailCheck.CheckedChanged += new EventHandler(OnScheduleChanged);
			AlertMailAddressBox.Location = new Point(30, 70);
			AlertMailAddressBox.Size = new Size(240, 22);
			AlertGroup.Controls.Add(AlertTosterCheck);
			AlertGroup.Controls.Add(AlertMailCheck);
			AlertGroup.Controls.Add(AlertMailAddressBox);

			OkBtn.Text = "OK";
			OkBtn.Location = new Point(136, 232);
			OkBtn.Click += new EventHandler(OnOk);
			CancelBtn.Text = "Cancel";
			CancelBtn.DialogResult = DialogResult.Cancel;
			CancelBtn.Location = new Point(217, 232);

			AcceptButton = OkBtn;
			CancelButton = CancelBtn;
			ClientSize = new Size(300, 266);
			Controls.Add(ScheduleGroup);
			Controls.Add(AlertGroup);
			Controls.Add(OkBtn);
			Controls.Add(CancelBtn);
			Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Text = "Tracking: " + m_Node.Text;
			ResumeLayout(false);
		}

		/// <summary>
		/// One handler for the three radios and the mail box; it ignores sender and recomputes
		/// every enabled state, so the constructor can call it with nulls.
		/// </summary>
		private void OnScheduleChanged(object sender, EventArgs e)
		{
			WeeklyDayCombo.Enabled = WeeklyRadio.Checked;
			DailyTimeCombo.Enabled = DailyRadio.Checked;
			PeriodCombo.Enabled = PeriodicallyRadio.Checked;
			AlertMailAddressBox.Enabled = AlertMailCheck.Checked;
		}

		private void OnOk(object sender, EventArgs e)
		{
			// If no radio is checked, Periodically is what gets saved.
			if (WeeklyRadio.Checked)
				m_Data.Scheduling.WatchSchedulingType = WatchSchedulingTypes.Weekly;
			else if (DailyRadio.Checked)
				m_Data.Scheduling.WatchSchedulingType = WatchSchedulingTypes.Daily;
			else
				m_Data.Scheduling.WatchSchedulingType = WatchSchedulingTypes.Periodically;
			m_Data.Scheduling.WeeklyDay = (WeeklyDays)WeeklyDayCombo.SelectedIndex;
			m_Data.Scheduling.DailyTime = (DailyTimes)DailyTimeCombo.SelectedIndex;
			m_Data.Scheduling.PeriodicallyPeriod = (PeriodicallyPeriods)PeriodCombo.SelectedIndex;
			m_Data.AlertToster = AlertTosterCheck.Checked;
			m_Data.AlertMail = AlertMailCheck.Checked;
			m_Data.AlertMailAddress = AlertMailAddressBox.Text;
			// OK always turns watching on, even if it was off before the dialog opened.
			m_Data.AutoWatch = true;

			// The clone is saved before it replaces SpecificData, so if Save throws, the Tag keeps
			// the old data and the dialog stays open.
			m_Data.Save(m_Node.FullPath);
			((FavTreeNodeData)m_Node.Tag).SpecificData = m_Data;
			DialogResult = DialogResult.OK;
		}
	}
}
