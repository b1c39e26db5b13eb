// Part of the SQL Server stand-in: a reader over results read whole into memory. Typed getters
// convert, since PostgreSQL answers COUNT and SUM of integers as bigint where SQL Server gives int.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace POS.Stubs.SqlServerOnPostgres
{
    public class BufferedDataReader : DbDataReader
    {
        private class Result
        {
            public string[] Names;
            public Type[] Types;
            public string[] TypeNames;
            public List<object[]> Rows = new List<object[]>();
        }

        private readonly List<Result> results = new List<Result>();
        private readonly int recordsAffected;
        private int resultIndex;
        private int rowIndex = -1;
        private bool closed;

        public BufferedDataReader(DbDataReader reader)
        {
            using (reader)
            {
                do
                {
                    var result = new Result
                    {
                        Names = new string[reader.FieldCount],
                        Types = new Type[reader.FieldCount],
                        TypeNames = new string[reader.FieldCount]
                    };
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Names[i] = reader.GetName(i);
                        result.Types[i] = reader.GetFieldType(i);
                        result.TypeNames[i] = reader.GetDataTypeName(i);
                    }
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    results.Add(result);
                } while (reader.NextResult());
                recordsAffected = reader.RecordsAffected;
            }
        }

        private Result Current { get { return results[resultIndex]; } }

        public override bool Read() { return ++rowIndex < Current.Rows.Count; }

        public override bool NextResult()
        {
            rowIndex = -1;
            return ++resultIndex < results.Count;
        }

        public override object GetValue(int ordinal) { return Current.Rows[rowIndex][ordinal]; }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Current.Rows[rowIndex], values, n);
            return n;
        }

        public override T GetFieldValue<T>(int ordinal)
        {
            object value = GetValue(ordinal);
            return value is T ? (T)value : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
        public override int FieldCount { get { return resultIndex < results.Count ? Current.Names.Length : 0; } }
        public override string GetName(int ordinal) { return Current.Names[ordinal]; }
        /// <summary>
        /// A name not among the columns gives -1 here, where provider readers such as SqlDataReader
        /// throw IndexOutOfRangeException; the name indexer then fails on the row array instead.
        /// </summary>
        public override int GetOrdinal(string name) { return Array.IndexOf(Current.Names, name); }
        public override Type GetFieldType(int ordinal) { return Current.Types[ordinal]; }
        public override string GetDataTypeName(int ordinal) { return Current.TypeNames[ordinal]; }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override bool HasRows { get { return resultIndex < results.Count && Current.Rows.Count > 0; } }
        public override bool IsClosed { get { return closed; } }
        public override int RecordsAffected { get { return recordsAffected; } }
        public override int Depth { get { return 0; } }
        /// <summary>
        /// Close only sets the flag: the provider's reader was already disposed in the constructor,
        /// and Read and GetValue go on working after Close, where provider readers throw
        /// InvalidOperationException.
        /// </summary>
        public override void Close() { closed = true; }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override bool GetBoolean(int ordinal) { return GetFieldValue<bool>(ordinal); }
        public override byte GetByte(int ordinal) { return GetFieldValue<byte>(ordinal); }
        public override char GetChar(int ordinal) { return GetFieldValue<char>(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return GetFieldValue<DateTime>(ordinal); }
        public override decimal GetDecimal(int ordinal) { return GetFieldValue<decimal>(ordinal); }
        public override double GetDouble(int ordinal) { return GetFieldValue<double>(ordinal); }
        public override float GetFloat(int ordinal) { return GetFieldValue<float>(ordinal); }
        public override Guid GetGuid(int ordinal) { return GetFieldValue<Guid>(ordinal); }
        public override short GetInt16(int ordinal) { return GetFieldValue<short>(ordinal); }
        public override int GetInt32(int ordinal) { return GetFieldValue<int>(ordinal); }
        public override long GetInt64(int ordinal) { return GetFieldValue<long>(ordinal); }
        public override string GetString(int ordinal) { return GetFieldValue<string>(ordinal); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return CopyOut((byte[])GetValue(ordinal), dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return CopyOut(GetString(ordinal).ToCharArray(), dataOffset, buffer, bufferOffset, length);
        }

        private static long CopyOut<T>(T[] data, long dataOffset, T[] buffer, int bufferOffset, int length)
        {
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }
    }
}
