/*
 * Maps between ADO.NET data and objects of T by reflection, matching each public property of T to
 * a column of the same name. The FillModel overloads narrow a DataSet to a table and a table to
 * rows, then copy column values into new T instances. FillDataSet and FillDataTable go the other
 * way: CreateData builds the columns from T's properties, and each object becomes one row. Null or
 * empty input yields null rather than an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace DALMERO.BLL
{
     public   class ModelConvert<T> where T : new()
    {
         #region 将dataset转换成泛型集合
         /// <summary>
         /// 将dataset表中的数据转换成泛型集合
         /// </summary>
         public List<T> FillModel(DataSet ds)
         {
             if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
             {
                 return null;
             }
             return FillModel(ds.Tables[0]);
         }
         #endregion

         #region  将dataset中的指定表格转换到数据集合
         /// <summary>
         /// 将dataset中的指定表格转换到数据集合
         /// </summary>
         public List<T> FillModel(DataSet ds, int index)
         {
             // A negative index is not caught here, so the Tables indexer throws. An index past
             // the last table returns null.
             if (ds == null || ds.Tables.Count <= index || ds.Tables[index].Rows.Count == 0)
             {
                 return null;
             }
             return FillModel(ds.Tables[index]);
         }
         #endregion

         #region 将数据table转换成泛型集合
         /// <summary>
         /// 将数据table转换成泛型集合
         /// </summary>
         public List<T> FillModel(DataTable dt)
         {
             if (dt == null || dt.Rows.Count == 0)
             {
                 return null;
             }
             List<T> modelList = new List<T>();
             foreach (DataRow dr in dt.Rows)
             {
                 T model = new T();
                 // Every public property of T needs a column of the same name in the row, or the
                 // row indexer throws. DBNull becomes null, and other values are assigned without
                 // conversion, so each column type must suit its property type.
                 foreach (PropertyInfo propertyInfo in typeof(T).GetProperties())
                 {

                     model.GetType().GetProperty(propertyInfo.Name).SetValue(model, dr[propertyInfo.Name] == DBNull.Value ? null : dr[propertyInfo.Name], null);
                 }
                 modelList.Add(model);
             }
             return modelList;
         }
         #endregion

         #region 将DataRow转换成对象
         /// <summary>
         /// 将一个DataRow转换成对象
         /// </summary>
         public T FillModel(DataRow dr)
         {
             if (dr == null)
             {
                 return default(T);
             }
             // Builds the instance the same way as new T() in the list overload. A null row gives
             // default(T), which is null for class types.
             T model = (T)Activator.CreateInstance(typeof(T));
             foreach (PropertyInfo propertyInfo in typeof(T).GetProperties())
             {

                 model.GetType().GetProperty(propertyInfo.Name).SetValue(model, dr[propertyInfo.Name] == DBNull.Value ? null : dr[propertyInfo.Name], null);
             }
             return model;
         }
         #endregion

         #region 传入对象集合,转换成Dataset
         /// <summary>
         /// 传入对象集合,返回DataSet
         /// </summary>
         public DataSet FillDataSet(List<T> modelList)
         {
             if (modelList == null || modelList.Count == 0)
             {
                 return null;
             }
             DataSet ds = new DataSet();
             // The DataSet holds the single table built by FillDataTable, named after T.
             ds.Tables.Add(FillDataTable(modelList));
             return ds;
         }
         #endregion

         #region 传入对象集合,转换成DataTable
         /// <summary>
         /// 传入对象集合,转换成DataTable
         /// </summary>
         public DataTable FillDataTable(List<T> modelList)
         {
             if (modelList == null || modelList.Count == 0)
             {
                 return null;
             }
             // The schema comes from T's properties alone, so every element of the list shares the
             // same columns.
             DataTable dt = CreateData(modelList[0]);

             foreach (T model in modelList)
             {
                 DataRow dataRow = dt.NewRow();
                 foreach (PropertyInfo propertyInfo in typeof(T).GetProperties())
                 {
                     // A null property value is written as DBNull.Value, because a DataRow cell
                     // cannot hold a CLR null.
                     dataRow[propertyInfo.Name] = propertyInfo.GetValue(model, null) ?? DBNull.Value;
                 }
                 dt.Rows.Add(dataRow);
             }
             return dt;
         }
         #endregion

         #region  根据传入对象确定转换成DataTable的结构

         private DataTable CreateData(T model)
         {
             DataTable dataTable = new DataTable(typeof(T).Name);
             foreach (PropertyInfo propertyInfo in typeof(T).GetProperties())
             {
                 // Nullable property types are unwrapped. For example, an int? property gives an
                 // Int32 column whose empty cells hold DBNull.
                 dataTable.Columns.Add(new DataColumn(propertyInfo.Name, Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType));
             }
             return dataTable;
         }
         #endregion
    }
}
