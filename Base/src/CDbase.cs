using System;
using System.Data;
using System.Data.OleDb;
namespace Base
{
	/// <summary>
	/// Класс работы с базой данных
	/// </summary>
	public class CDbase :   IDisposable
	{
		private static string m_strNamedb = "Log.mdb";

		public CDbase()
		{
			try
			{
                // The file name is read only here, so SetNameDataBase affects only instances
                // created after it is called.
                dbCon = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + m_strNamedb);
			}
			catch (OleDbException oOleDbException)
			{
                CError.WriteErrorFileDb(oOleDbException, true);
			}
		}

		/// <summary>
		/// Открытие базы
		/// </summary>
		public void Open()
		{
			try
			{
				dbCon.Open();
			}
			catch (OleDbException oOleDbException)
			{
                CError.WriteErrorFileDb(oOleDbException, true);
			}
		}

		/// <summary>
		/// Закрытие базы
		/// </summary>
		public void Close()
		{
			try
			{
				dbCon.Close();
			}
			catch (OleDbException oOleDbException)
			{
                CError.WriteErrorFileDb(oOleDbException, true);
			}
		}

		/// <summary>
		/// Проверка, есть ли связь с БД
		/// </summary>
		public bool IsOpenDB()
		{
			// Only the exact Open state counts; Closed, Broken or any other state reports false.
			return (dbCon.State == ConnectionState.Open);
		}

		/// <summary>
		/// Установка имени базы, с которой должна осуществляться связь
		/// </summary>
		static public void SetNameDataBase(string strNamedb)
		{
			// Shared by all instances; connections already built keep their name.
			m_strNamedb = strNamedb;
		}

        public void Dispose()
        {
            try
            {
                // Only an open connection is closed, and errors are logged rather than thrown.
                if (IsOpenDB())
                {
                    dbCon.Close();
                }
            }
            catch (OleDbException oOleDbException)
            {
                CError.WriteErrorFileDb(oOleDbException, true);
            }
        }

        ~CDbase()
        {
        }

        private OleDbConnection dbCon;
    }
}
