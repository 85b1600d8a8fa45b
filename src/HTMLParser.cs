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

		protected System.Collections.ArrayList m_list;

		/// <summary>
		/// オブジェクト複製
		/// </summary>
		/// <returns>複製元</returns>
		public override object Clone()
		{
			AttributeList objList = new AttributeList();

			for(int i=0;i<m_list.Count;i++)
			{
				// Each element is cloned, so the copy shares no Attribute objects with the source.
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
				// An out-of-range index returns null instead of throwing. The name indexer depends
				// on this to stop its loop.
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
				// The loop ends when this[i] returns null past the last element. Names are matched
				// ignoring case, and the first match wins.
				for(int i=0;this[i] != null;i++)
				{
					if(this[i].Name.ToLower().Equals(index.ToLower()))
					{
						return this[i];
					}
				}
				return null;
			}
		}
}
}
