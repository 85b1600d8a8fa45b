/*
 * Holds HTML tag data and reads it out of a string one step at a time. Attribute is a name/value
 * pair that also keeps the quote character around the value. AttributeList is itself an Attribute:
 * its Name holds the tag name and its list holds the tag's attributes. ParseHTML keeps the source
 * and a read position. Each Parse call consumes either one text character or a whole tag, and a
 * whole tag becomes a fresh AttributeList that GetTag returns until the next tag is read, so
 * callers check Eof before each Parse.
 */
using System;

namespace WebUtil
{
	/// <summary>
	/// Onceタグクラス
	/// </summary>
	public class Attribute : ICloneable
	{
		private string m_name;
		private string m_value;
		/// <summary>
		/// Quote character that enclosed the value in the source, or '\0' when the value was
		/// unquoted, absent or built without one.
		/// </summary>
		private char m_delim;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="name">名前</param>
		/// <param name="value">値</param>
		/// <param name="delim">区分</param>
		public Attribute(string name, string value, char delim)
		{
			m_name = name;
			m_value = value;
			m_delim = delim;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Attribute() : this("", "", '\0'){}


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="name">名前</param>
		/// <param name="value">値</param>
		public Attribute(string name, string value) : this(name, value, '\0')
		{
		}

		/// <summary>
		/// 区分プロパティ
		/// </summary>
		public char Delim
		{
			set
			{
				m_delim = value;
			}
			get
			{
				return m_delim;
			}
		}

		/// <summary>
		/// 名前プロパティ
		/// </summary>
		public string Name
		{
			set
			{
				m_name = value;
			}
			get
			{
				return m_name;
			}
		}

		/// <summary>
		/// 値プロパティ
		/// </summary>
		public string Value
		{
			set
			{
				m_value = value;
			}
			get
			{
				return m_value;
			}
		}
		#region ICloneable メンバ

		/// <summary>
		/// オブジェクト複製
		/// </summary>
		/// <returns>複製元</returns>
		public virtual object Clone()
		{
			return new Attribute(m_name,m_value,m_delim);
		}

		#endregion
	}

	/// <summary>
	/// Onceリストクラス
	/// </summary>
	public class AttributeList : Attribute
	{

		/// <summary>
		/// Entries in insertion order; lookups by name return the first match, so with a repeated
		/// name only the first entry is found.
		/// </summary>
		protected System.Collections.ArrayList m_list;

		/// <summary>
		/// オブジェクト複製
		/// </summary>
		/// <returns>複製元</returns>
		public override object Clone()
		{
			// Builds a new list holding a clone of each entry; the new list's own Name and Value
			// start empty.
			AttributeList objList = new AttributeList();

			for(int i=0;i<m_list.Count;i++)
			{
				objList.Add((Attribute)this[i].Clone());
			}

			return objList;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AttributeList() :base("","")
		{
			m_list = new System.Collections.ArrayList();
		}

		/// <summary>
		/// 追加
		/// </summary>
		/// <param name="a">追加するオブジェクト</param>
		public void Add(Attribute a)
		{
			m_list.Add(a);
		}

		/// <summary>
		/// クリア
		/// </summary>
		public void Clear()
		{
			m_list.Clear();
		}

		/// <summary>
		/// 空かどうか
		/// </summary>
		/// <returns>空ならTrue</returns>
		public bool IsEmpty()
		{
			return m_list.Count <= 0;
		}


		/// <summary>
		/// 設定
		/// </summary>
		/// <param name="name">名前</param>
		/// <param name="value">値</param>
		public void Set(string name,string value)
		{
			// A null name is ignored and a null value is stored as empty; an entry whose name
			// matches ignoring case is updated in place, otherwise a new one is appended.
			if(name == null) return;
			if(value == null) value = "";
			Attribute a = this[name];
			if(a == null)
			{
				a = new Attribute(name,value);
				Add(a);
			}
			else
			{
				a.Value = value;
			}
		}

		/// <summary>
		/// 件数取得
		/// </summary>
		public int Count
		{
			get
			{
				return m_list.Count;
			}
		}


		/// <summary>
		/// データ一覧
		/// </summary>
		/// <value></value>
		public System.Collections.ArrayList List
		{
			get
			{
				return m_list;
			}
		}

		/// <summary>
		/// 配列
		/// </summary>
		public Attribute this[int index]
		{
			get
			{
				// An index at or past Count returns null instead of throwing, which the name
				// lookup below uses to end its loop.
				if(index < m_list.Count)
				{
					return (Attribute)m_list[index];
					
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// 配列
		/// </summary>
		public Attribute this[string index]
		{
			get
			{
				for(int i=0;this[i] != null;i++)
				{
					// Both names go through ToLower, so HREF and href match.
					if(this[i].Name.ToLower().Equals(index.ToLower()))
					{
						return this[i];
					}
				}
				return null;
			}
		}
}

	/// <summary>
	/// HTML解析クラス
	/// </summary>
	public class ParseHTML
	{
		private string m_source = "";
		/// <summary>
		/// Index of the next unread character in m_source; setting Source resets it to 0.
		/// </summary>
		private int m_idx;
		/// <summary>
		/// Last tag read; each tag gets a new object, so a list returned earlier by GetTag is not
		/// changed by later parsing.
		/// </summary>
		private AttributeList m_tag = new AttributeList();

		/// <summary>
		/// 解析するHTMLプロパティ(設定すると先頭から読み直す)
		/// </summary>
		public string Source
		{
			set
			{
				m_source = value;
				m_idx = 0;
			}
			get
			{
				return m_source;
			}
		}

		/// <summary>
		/// 最後まで読んだかどうか
		/// </summary>
		/// <returns>最後ならTrue</returns>
		public bool Eof()
		{
			return m_idx >= m_source.Length;
		}

		/// <summary>
		/// 最後に読んだタグ取得
		/// </summary>
		/// <returns>タグ名と属性の一覧</returns>
		public AttributeList GetTag()
		{
			return m_tag;
		}

		/// <summary>
		/// 次を読む。タグなら全体を読んで0を返し、それ以外は読んだ文字を返す
		/// </summary>
		/// <returns>読んだ文字、タグなら0</returns>
		public char Parse()
		{
			// Call only while Eof is false, since m_source[m_idx] is read before any check. A '<'
			// that is the last character is returned as text.
			char ch = m_source[m_idx++];
			if(ch != '<' || Eof()) return ch;

			if(string.CompareOrdinal(m_source, m_idx, "!--", 0, 3) == 0)
			{
				// コメントは読み飛ばす
				int end = m_source.IndexOf("-->", m_idx + 3);
				// A comment is consumed whole and '<' is returned, not '\0', so callers treat it
				// as text; an unclosed comment runs to the end of the source.
				m_idx = (end == -1) ? m_source.Length : end + 3;
				return ch;
			}
			char next = m_source[m_idx];
			// A '<' followed by anything but a letter, '/' or '!' is plain text, as in a < b.
			if(!char.IsLetter(next) && next != '/' && next != '!') return ch;

			m_tag = new AttributeList();
			m_tag.Name = ReadWord();
			while(!Eof())
			{
				SkipWhiteSpace();
				if(Eof()) break;
				if(m_source[m_idx] == '>')
				{
					m_idx++;
					break;
				}
				// A '/' (as in <br/>), or a character that ends a word such as a stray '=', gives
				// an empty name and is skipped one character at a time.
				string name = (m_source[m_idx] == '/') ? "" : ReadWord();
				if(name == "")
				{
					m_idx++;
					continue;
				}
				string value = "";
				char delim = '\0';
				SkipWhiteSpace();
				// An attribute without '=' gets an empty value: <a href="x.html" download> gives
				// href with value x.html and delim '"', and download with an empty value.
				if(!Eof() && m_source[m_idx] == '=')
				{
					m_idx++;
					SkipWhiteSpace();
					if(!Eof() && (m_source[m_idx] == '"' || m_source[m_idx] == '\''))
					{
						delim = m_source[m_idx++];
						int end = m_source.IndexOf(delim, m_idx);
						if(end == -1) end = m_source.Length;
						value = m_source.Substring(m_idx, end - m_idx);
						// An unclosed quote takes the rest of the source as the value and leaves
						// the position at the end.
						m_idx = Math.Min(end + 1, m_source.Length);
					}
					else
					{
						int start = m_idx;
						while(!Eof() && m_source[m_idx] != '>' && !char.IsWhiteSpace(m_source[m_idx])) m_idx++;
						value = m_source.Substring(start, m_idx - start);
					}
				}
				m_tag.Add(new Attribute(name, value, delim));
			}
			return '\0';
		}

		/// <summary>
		/// 空白を読み飛ばす
		/// </summary>
		private void SkipWhiteSpace()
		{
			while(!Eof() && char.IsWhiteSpace(m_source[m_idx])) m_idx++;
		}

		/// <summary>
		/// 名前を読む(空白、=、>、/の前まで。先頭の/は名前に含める)
		/// </summary>
		/// <returns>名前</returns>
		private string ReadWord()
		{
			int start = m_idx;
			while(!Eof())
			{
				char ch = m_source[m_idx];
				// A '/' ends a word only after its first character, so a closing-tag name such as
				// /a keeps its slash while br/> yields br.
				if(char.IsWhiteSpace(ch) || ch == '=' || ch == '>' || (ch == '/' && m_idx > start)) break;
				m_idx++;
			}
			return m_source.Substring(start, m_idx - start);
		}
	}
}
