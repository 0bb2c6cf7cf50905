/*
 * Decides whether a comment should be hidden. The predicates test for runs of a repeated
 * character, substring matches against NG words, Hangul characters, an exact match against NG IDs,
 * and command attributes (position, alignment, size, colour) that an NG_Command does not allow.
 * Each predicate returns true as soon as one rule hits, and the caller combines them. The word and
 * ID lists come from line-per-entry Shift_JIS files through the two Load methods, which both reuse
 * the single sr field for reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Cometan
{
// NGID
public class NG_ID
{
    public string id;
    public NG_ID()
    {
        id = "";
    }
}

// NG単語
public class NG_Word
{
    /// <summary>
    /// Contain_NGWord uses String.Contains, and an empty pattern matches every comment. Only
    /// entries that skip the load path can keep the default empty string.
    /// </summary>
    public string word;

    public NG_Word()
    {
        word = "";
    }
}

// NG
public class NG
{
    // ファイル読み
    private StreamReader sr;
    /// <summary>
    /// NG files are read as Shift_JIS.
    /// </summary>
    private Encoding shiftJis = Encoding.GetEncoding("shift_jis");

    // NG系の関数をクラス化する
    public Boolean SameCharLength(string word, int limit)
    {
        // A word shorter than limit cannot hold a run of limit characters. count only reaches
        // limit - 1 after at least one equal pair, so any limit of 1 or less still needs two equal
        // neighbours to return true.
        if (word.Length < limit)
        {
            // 文字数が指定数より少なければ判定しない
            return false;
        }
        // 同じ文字が何回続いたかカウントする
        for (int i = 0; i < word.Length - 1; )
        {
            // count is how many characters after word[i] repeat it. A run of limit equal
            // characters therefore gives count == limit - 1.
            int count = 0;
            int j;
            for (j = i + 1; j < word.Length; j++)
            {
                if (word[i] != word[j])
                {
                    break;
                }
                // 同じ文字
                count++;
                // With "aabbb" and limit 3, the run at i=0 stops at j=2 ('b' differs), then i=2
                // counts j=3 and j=4 and returns true when count hits 2.
                if (count >= limit - 1)
                {
                    // 同じ文字が指定数続いたら終了
                    return true;
                }
            }
            // Jumping to j, the first differing character or word.Length, scans each run once and
            // always moves forward, because j starts at i + 1.
            i = j;
        }
        // カウントしても、この中に同じ文字が〇文字続いた文字列がなかったら、
        // falseを返す
        return false;
    }

    // 単語単位の処理
    public Boolean Contain_NGWord(ref List<NG_Word> words, string comment)
    {
        // Linear scan in list order that returns on the first NG word found anywhere in the
        // comment. The ordinal, case-sensitive match comes from String.Contains, and the list is
        // only read even though it is passed by ref.
        foreach (var w in words)
        {
            // Only a shortcut, since Contains would already fail when the NG word is longer than
            // the comment.
            if (comment.Length < w.word.Length)
            {
                // NG単語より短い場合はスルー
                continue;
            }

            if (comment.Contains(w.word))
            {
                return true;
            }
        }
        return false;
    }

    // ハングル文字
    public Boolean Contain_hangeul(string comment)
    {
        // Ranges cover Hangul Jamo (U+1100–U+11F9), compatibility Jamo (U+3131–U+318E) and
        // precomposed syllables (U+AC00–U+D7A3). One matching character is enough.
        Regex regex = new Regex("[ᄀ-ᇹㄱ-ㆎ가-힣]");
        if (regex.IsMatch(comment))
        {
            return true;
        }
        return false;
    }

    // NGID
    public Boolean Contain_NGID(ref List<NG_ID> ids, string current_id)
    {
        // Exact string equality against each entry, so an empty list returns false.
        foreach (var id in ids)
        {
            if (current_id == id.id)
            {
                return true;
            }
        }
        return false;
    }

    // NGコマンド
    public Boolean Contain_NGCommand(ref NG_Command ng_comm, 
        int num_brush, int pos, int yoko_pos, int size)
    { // 呼び出し元は汚くなるが使いまわせるし、わかりやすいのでOKでしょ。
        // numbrush 0:default 1:Red 2:pink 3:orange 4:yellow 5:green 6:cyan 
        //          7:blue 8:purple 9:black
        // pos      1:ue 2:shita 3:naka
        // yoko_pos 2:migi 1:hidari 3:chu
        // size     2:small 1:big
        if (pos > 0)
        {
            // 上
            if (!ng_comm.ue)
            {
                // A false flag in ng_comm marks that attribute value as NG. A value of 0, or one
                // with no branch such as pos 4, never triggers. Groups are checked in the order
                // position, horizontal position, size, colour, and the first hit returns: pos=2
                // with ng_comm.shita false gives true whatever the colour.
                if (pos == 1)
                {
                    return true;
                }
            }
            // 下
            if (!ng_comm.shita)
            {
                if (pos == 2)
                {
                    return true;
                }
            }
            // 中
            if (!ng_comm.naka)
            {
                if (pos == 3)
                {
                    return true;
                }
            }
        }

        // 横位置指定
        if (yoko_pos > 0)
        {
            // 左
            if (!ng_comm.hidari)
            {
                if (yoko_pos == 1)
                {
                    return true;
                }
            }
            // 右
            if (!ng_comm.migi)
            {
                if (yoko_pos == 2)
                {
                    return true;
                }
            }
            // 中央揃え
            if (!ng_comm.chu)
            {
                if (yoko_pos == 3)
                {
                    return true;
                }
            }
        }

        // サイズ指定
        if (size > 0)
        {
            // big
            if (!ng_comm.big)
            {
                if (size == 1)
                {
                    return true;
                }
            }
            // small
            if(!ng_comm.small)
            {
                if (size == 2)
                {
                    return true;
                }
            }
        }

        // The colour test is != 0 rather than > 0, but negative values match none of the branches
        // 1–9 and fall through.
        if (num_brush != 0)
        {
            // red
            if (!ng_comm.red)
            {
                if (num_brush == 1)
                {
                    return true;
                }
            }
            // pink
            if (!ng_comm.pink)
            {
                if (num_brush == 2)
                {
                    return true;
                }
            }
            // orange
            if (!ng_comm.orange)
            {
                if (num_brush == 3)
                {
                    return true;
                }
            }
            // yellow
            if (!ng_comm.yellow)
            {
                if (num_brush == 4)
                {
                    return true;
                }
            }
            // green
            if (!ng_comm.green)
            {
                if (num_brush == 5)
                {
                    return true;
                }
            }
            // cyan
            if (!ng_comm.cyan)
            {
                if (num_brush == 6)
                {
                    return true;
                }
            }
            // blue
            if (!ng_comm.blue)
            {
                if (num_brush == 7)
                {
                    return true;
                }
            }
            // purple
            if (!ng_comm.purple)
            {
                if (num_brush == 8)
                {
                    return true;
                }
            }
            // black
            if (!ng_comm.black)
            {
                if (num_brush == 9)
                {
                    return true;
                }
            }
        }
        // Reached when every given attribute is allowed or unset.
        return false;
    }

    /// <summary>
    /// For a missing file, an empty file is created and null is returned, not an empty list, so
    /// callers must handle null. Later calls read that file and get an empty list.
    /// </summary>
    public List<NG_ID> Load_NG_ID(string filename)
    {
        /*
         * 初めてプログラムを起動した時、NGIDが空欄だとエラーが発生するため
         * NGIDに空欄であった場合は空のファイルを作っとく。
         */
        if (!File.Exists(filename))
        {
            // ファイルが存在しなかったら・・・
            FileStream fs = File.Create(filename);
            // Closing the handle from File.Create right away keeps the new file from staying open.
            fs.Close();
            return null;
        }

        // Lines are decoded as Shift_JIS. The field sr is shared with Load_NG_Word.
        sr = new StreamReader(filename, shiftJis);

        List<NG_ID> ids = new List<NG_ID>();

        int num = 0;
        while (sr.Peek() >= 0)
        {
            string temp = sr.ReadLine();
            // Only empty lines are dropped. Whitespace-only lines and trailing spaces are kept
            // verbatim because nothing is trimmed.
            if (string.IsNullOrEmpty(temp))
            {
                continue;
            }
            ids.Add(new NG_ID());
            // num always equals ids.Count here, because skipped lines never add an element.
            ids[num].id = temp;
            num++;
        }

        sr.Close();

        return ids;
    }

    // NG_WORD
    public List<NG_Word> Load_NG_Word(string filename)
    {
        /*
         * 初めてプログラムを起動した時、NGWORDが空欄だとエラーが発生するため
         * NGWORDに空欄であった場合は空のファイルを作っとく。
         */
        if (!File.Exists(filename))
        {
            // ファイルが存在しなかったら・・・
            FileStream fs = File.Create(filename);
            fs.Close();
            // Same rule as Load_NG_ID: a missing file is created empty and null is returned.
            return null;
        }

        sr = new StreamReader(filename, shiftJis);

        List<NG_Word> words = new List<NG_Word>();

        int num = 0;
        while (sr.Peek() >= 0)
        {
            string temp = sr.ReadLine();
            // Whitespace-only lines survive and would then match any comment containing that
            // whitespace in Contain_NGWord.
            if (string.IsNullOrEmpty(temp))
            {
                continue;
            }
            words.Add(new NG_Word());
            words[num].word = temp;
            num++;
        }

        sr.Close();

        return words;
    }
}
}
