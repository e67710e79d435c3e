/*
 * Builds a 108-entry table of equal-tempered pitch frequencies around a reference frequency, finds
 * the nearest table index for a frequency, and compares ratios within a fixed absolute tolerance.
 * Frequency.Init must run before ToKey, because Of stays null until then. The file also holds
 * shared colors and play-length constants, plus helpers for lazily listing combinations and for
 * taking the max or min of a sequence with a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
    public class Frequency
    {
        /// <summary>
        /// 誤差判定の閾値。2%
        /// </summary>
        public const double ErrorThreshold = 0.02;

        /// <summary>
        /// 各音階の周波数と基本周波数A4
        /// </summary>
        public static double[] Of;

        public static void Init(double frequency)
        {
            Of = new double[108];
            for (int i = 0; i < Of.Length; i++)
            {
                // Index 45 equals the reference, and each index step multiplies by 2^(1/12). With
                // 440, index 57 gives 880, index 33 gives 220, and index 0 gives about 32.7.
                Of[i] = frequency * Math.Pow(2, (i - 45) / (double)12);
            }
        }

        /// <summary>
        /// 引数の比率が同じ比率かどうか
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>同じ比率である場合にtrue</returns>
        public static bool IsSameRatio(double left, double right)
        {
            // The tolerance is absolute, not relative: 1.25 against 1.26 differs by 0.01 and
            // counts as the same ratio.
            return Math.Abs(left - right) < ErrorThreshold;
        }

        /// <summary>
        /// 周波数から音階に変換する。
        /// </summary>
        /// <param name="frequency">周波数</param>
        /// <returns>音階</returns>
        public static int ToKey(double frequency)
        {
            // Frequencies outside the table clamp to the nearest end, 0 or 107, because the search
            // always narrows to an adjacent pair.
            return SearchKey(frequency, 0, Of.Length - 1);
        }

        /// <summary>
        /// frequencyに最も近い値を探す。（二分探索で探す）
        /// </summary>
        /// <param name="frequency">周波数</param>
        /// <param name="left">左インデックス</param>
        /// <param name="right">右インデックス</param>
        /// <returns>音階</returns>
        private static int SearchKey(double frequency, int left, int right)
        {
            // With two adjacent entries, the closer one wins. An exact tie goes to the lower
            // index.
            if (left + 1 == right)
            {
                if (Math.Abs(Of[right] - frequency) < Math.Abs(Of[left] - frequency))
                {
                    return right;
                }
                else
                {
                    return left;
                }
            }
            else
            {
                // Because left + 1 < right here, middle lies strictly between them, so each
                // recursive range is smaller and the search ends.
                int middle = (right + left) / 2;
                if (frequency < Of[middle])
                {
                    return SearchKey(frequency, left, middle);
                }
                else if (frequency == Of[middle])
                {
                    return middle;
                }
                else
                {
                    return SearchKey(frequency, middle, right);
                }
            }
        }
    }

    class GlobalConst
    {
        /// <summary>
        /// 選択色
        /// </summary>
        public static readonly Rgb SelectionColor = new Rgb()
        {
            R = 255,
            G = 200,
            B = 0,
        };

        /// <summary>
        /// お気に入りの和音色
        /// </summary>
        public static readonly Rgb FavoriteColor = new Rgb()
        {
            R = 255,
            G = 112,
            B = 80,
        };

        /// <summary>
        /// 推奨和音で使う色
        /// </summary>
        public static readonly Rgb SuggestionColor1 = new Rgb()
        {
            R = 100,
            G = 149,
            B = 237,
        };

        /// <summary>
        /// 推奨和音で使う色
        /// </summary>
        public static readonly Rgb SuggestionColor2 = new Rgb()
        {
            R = 65,
            G = 105,
            B = 225,
        };

        public const double KeyPlayLength = 2000;
        public const double QuarterPlayLength = 1000;
        public const double TestPlayLength = 3000;
    }

    public static class MathUtil
    {
        /// <summary>
        /// combination列挙を行う。
        /// </summary>
        /// <typeparam name="T">列挙する型</typeparam>
        /// <param name="items">取得する元になるコレクション</param>
        /// <param name="r">取得する数</param>
        /// <returns>新たに生成した配列</returns>
        public static IEnumerable<IEnumerable<T>> Combination<T>(this IEnumerable<T> items, int r)
        {
            // Choosing zero items yields exactly one empty sequence. This is the base case that
            // lets each level prepend its element.
            if (r == 0)
            {
                yield return Enumerable.Empty<T>();
            }
            else
            {
                // i counts the position just after x, so c holds only the later elements. Results
                // therefore keep source order and never repeat an element. For example, [a,b,c]
                // with r = 2 yields ab, ac, bc, and r = 4 yields nothing.
                var i = 1;
                foreach (var x in items)
                {
                    // x がスタート位置の Combination アイテムを取得し，スタート位置の要素を連結しなおした配列を yield return する
                    var c = items.Skip(i);
                    foreach (var o in Combination(c, r - 1))
                    {
                        yield return Before(o, x);
                    }

                    ++i;
                }
            }
        }

        /// <summary>
        /// 先頭に一つ要素を追加して返す。
        /// </summary>
        /// <typeparam name="T">要素の型</typeparam>
        /// <param name="items">要素列</param>
        /// <param name="first">先頭に挿入する要素</param>
        /// <returns>挿入する処理を後回しにした配列</returns>
        private static IEnumerable<T> Before<T>(IEnumerable<T> items, T first)
        {
            // The element is prepended lazily: nothing is copied until the result is enumerated.
            yield return first;
            foreach (var x in items) { yield return x; }
        }

        /// <summary>
        /// 配列から最大の値を取り出して返す。
        /// </summary>
        /// <param name="values">配列</param>
        /// <returns>配列の中で最大の値</returns>
        public static double GetMaxOrDefault(IEnumerable<double> values, double defaultValue)
        {
            // double.MinValue acts as the "no value seen" marker. An empty sequence, or one whose
            // maximum is exactly that value, returns the default instead.
            double result = double.MinValue;
            foreach (var value in values)
            {
                result = Math.Max(value, result);
            }
            if (result == double.MinValue)
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// 配列から最大の値を取り出して返す。 
        /// </summary>
        /// <param name="values">配列</param>
        /// <returns>配列の中で最大の値</returns>
        public static int GetMaxOrDefault(IEnumerable<int> values, int defaultValue)
        {
            // Int32.MinValue marks "no value seen": {3, 7} gives 7, and an empty sequence gives
            // the default.
            int result = Int32.MinValue;
            foreach (var value in values)
            {
                result = Math.Max(value, result);
            }
            if (result == Int32.MinValue)
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// 配列から最小の値を取り出して返す。
        /// </summary>
        /// <param name="values">配列</param>
        /// <returns>配列の中で最小の値</returns>
        public static int GetMinOrDefault(IEnumerable<int> values, int defaultValue)
        {
            // Int32.MaxValue marks "no value seen", so a sequence whose smallest value is exactly
            // Int32.MaxValue also returns the default.
            int result = Int32.MaxValue;
            foreach (var value in values)
            {
                result = Math.Min(value, result);
            }
            if (result == Int32.MaxValue)
            {
                result = defaultValue;
            }
            return result;
        }
    }
}
