/*
 * Lists intervals from five minutes to twelve hours, with implicit values rising 0 to 14.
 */
using System.Windows.Forms;

namespace FavCommonData {
public enum PeriodicallyPeriods {
	_5_min,
	_15_min,
	_30_min,
	
	_1_hour,
	_2_hours,
	_3_hours,
	_4_hours,
	_5_hours,
	_6_hours,
	_7_hours,
	_8_hours,
	_9_hours,
	_10_hours,
	_11_hours,
	_12_hours
}

}
