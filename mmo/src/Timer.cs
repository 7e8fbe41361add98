/*
 * Provides time conversions, a polled timer list and a seeded random generator. Timer holds one
 * scheduled callback, plus static conversions between local time, seconds since 1970, yyyyMMdd day
 * numbers and game time, which runs five hours behind. TimerManager advances its timers only when
 * Update is called with elapsed milliseconds. MyRandom is a linear congruential generator.
 */
using System;
using System.Collections.Generic;

namespace mmo
{
	public class Timer
	{
		public int timerId = 0;

		// 间隔时间（毫秒）
		public int interval = 1000;

		// 流逝时间（毫秒）
		public int elapsed = 0;
				
		// 循环次数(<0表示无线循环)
		public int loopTimes = -1;
		// 回调
		public TimerDelegate callback;

		// 从1970开始的秒数
		public static int TimestampNow()
		{
			// Subtracts from local time, so the count is local seconds since 1970, not UTC;
			// ToDateTime and ToTimestamp use the same base and invert each other.
			return (int)((DateTime.Now - new DateTime(1970, 1, 1))).TotalSeconds;
		}

		// 把时间戳转成时间
		public static DateTime ToDateTime(int timestamp)
		{
			return new DateTime(1970, 1, 1).AddSeconds(timestamp);
		}

		// 把时间转成时间戳
		public static int ToTimestamp(DateTime dt)
		{
			return (int)((dt - new DateTime(1970, 1, 1))).TotalSeconds;
		}

		/// <summary>
		/// 今天几点的时间戳
		/// </summary>
		/// <param name="hour"></param>
		/// <returns></returns>
		public static int TodayHourTimestamp(int hour)
		{
			return ToTimestamp(DateTime.Now.Date.AddHours(hour));
		}

		// 游戏时间比真实时间晚gameDayDelayHours小时
		private static int gameDayDelayHours = 5;
		// 把真实时间转成游戏时间
		public static DateTime ToGameDateTime(DateTime dt)
		{
			// The game day changes at 05:00 real time; 04:30 real time still falls in the previous
			// game day.
			return dt.AddHours(-gameDayDelayHours);
		}

		// 游戏的当前时间
		public static DateTime GameNow()
		{
			return ToGameDateTime(DateTime.Now);
		}

		// 把时间戳转换成游戏的时间
		public static DateTime ToGameDateTime(int timestamp)
		{
			return ToGameDateTime(ToDateTime(timestamp));
		}

		// 把某个游戏时间转换成时间戳
		public static int GameDateTimeToTimestamp(DateTime dt)
		{
			return ToTimestamp(dt.AddHours(gameDayDelayHours));
		}
		public static int GetDay(DateTime dt)
		{
			// Encodes the date as a decimal yyyyMMdd, so month 3, day 5 adds 305 to year*10000;
			// ToDay splits it back.
			return dt.Year * 10000 + dt.Month * 100 + dt.Day;
		}

		/// <summary>
		/// 把yyyyMMdd格式的天数转换成日期
		/// </summary>
		/// <param name="day"></param>
		public static DateTime ToDay(int day)
		{
			return new DateTime(day / 10000, (day % 10000) / 100, day % 100);
		}

		// 获取游戏当前日期
		public static int GameNowDay()
		{
			return GetDay(GameNow());
		}

		// 把时间戳转换成游戏时间日期
		public static int Timestamp2GameDay(int timestamp)
		{
			return GetDay(ToGameDateTime(timestamp));
		}

		// 检查一个时间戳是否在游戏时间的今天
		public static bool TimestampInGameToday(int timestamp)
		{
			return (Timestamp2GameDay(timestamp) == GameNowDay());
		}

		public static MyRandom rand = new MyRandom(DateTime.Now.Millisecond);
	}

	// 定时器管理器
	public class TimerManager
	{
		private int timerId = 0;

		private List<Timer> listTimer = new List<Timer>();
		private List<int> listRemove = new List<int>();
		private List<int> listDel = new List<int>();

		// interval=Milliseconds
		public int AddTimer(int interval, TimerDelegate callback)
		{
			return AddTimer(interval, -1, callback);
		}

		public int AddTimer(int interval, int loopTimes, TimerDelegate callback)
		{
			Timer t = new Timer();
			t.timerId = ++timerId;
			t.interval = interval;
			t.callback = callback;
			t.loopTimes = loopTimes;

			listTimer.Add(t);
			return t.timerId;
		}

		public void RemoveTimer(int timerId)
		{
			// Only queued; the removal happens at the start of the next Update.
			listRemove.Add(timerId);
		}

		// 更新定时器
		public void Update(int delta)
		{
			// 先删除需要删除的定时器
			foreach(int timerId in listRemove)
			{
				int idx = FindTimer(timerId);
				if (idx >= 0)
					listTimer.RemoveAt(idx);
			}
			listRemove.Clear();
			// 更新定时器
			int idxTimer = 0;
			for (idxTimer = 0; idxTimer < listTimer.Count; idxTimer++)
			{
				Timer t = listTimer[idxTimer];
				t.elapsed += delta;
				// A timer fires at most once per Update. With interval 1000 and delta 2500,
				// elapsed drops to 1500 after firing.
				if (t.elapsed < t.interval)
					continue;
				t.elapsed -= t.interval;
				t.callback(t.timerId);
				
				//如果loopTimes<0,则无限循环
				if (t.loopTimes < 0)
					continue;
				
				// loopTimes n means n + 1 fires; with 0 the timer fires once, counts down to -1
				// and is removed.
				t.loopTimes--;
				if (t.loopTimes >= 0)
					continue;

				// Front insertion keeps the indices descending, so each removal leaves the later
				// ones valid.
				listDel.Insert(0, idxTimer);
			}

			foreach (int idx in listDel)
			{
				listTimer.RemoveAt(idx);
			}
			listDel.Clear();
		}

		private int FindTimer(int timerId)
		{
			for (int i = 0; i < listTimer.Count; i++)
			{
				if (timerId == listTimer[i].timerId)
					return i;
			}
			return -1;
		}

	}
	
	// 我们的伪随机数发生器 MyRandom
	public class MyRandom
	{
		public int seed = 0;
		int a = 48271;
		int m = 2147483647;

		int r = 3399;
		int q = 44488;

		public MyRandom(int initSeed) 
		{
			seed = initSeed % 1000;
		}

		public int Next(int maxNum)
		{
			if (maxNum > 0)
			{
				// Computes seed * a mod m without int overflow, using q = m / a and r = m % a; a
				// negative result is lifted by adding m.
				if ((seed = (seed % q) * a - (seed / q) * r) < 0)
				{
					seed += m;
				}
				if (seed < 1)
					seed = m - 1;
				return (seed - 1) % maxNum;
			}
			else
			{
				return 0;
			}
		}

		public int Next100()
		{
			return Next(100);
		}

		// 指定min和max，提供方便的接口
		public int Next(int minNum, int maxNum)
		{
			return minNum + Next(maxNum - minNum);
		}

		public void TestNext(int times, int maxNum)
		{
			int[] arrayNum = new int[maxNum];
			for (int i = 0; i < times; i++)
			{
				int idx = Next(maxNum);
				arrayNum[idx] += 1;
			}

			for (int i = 0; i < maxNum; i++)
			{
				Console.WriteLine("num {0} times {1} Deviation {2}",
					i.ToString("D3"),
					arrayNum[i].ToString("D5"),
					(1000 * (arrayNum[i] - (times / maxNum)) / (times / maxNum)));
			}
		}

	}
}
