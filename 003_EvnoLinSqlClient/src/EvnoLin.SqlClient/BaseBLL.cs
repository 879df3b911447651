/*
 * Gives business code one entry point for entity inserts, updates, deletes and queries by
 * forwarding every call unchanged to a single BaseDAL instance and returning its result. Overloads
 * without a SqlHelper argument call the matching BaseDAL overload without one. Overloads with a
 * SqlHelper pass the caller's helper through, so several calls can share one helper, such as the
 * one TryTran hands to its callback.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EvnoLin.SqlClient
{
    /// <summary>
    /// 通用业务基类
    /// </summary>
    public class BaseBLL
    {
        /// <summary>
        /// Created with each BaseBLL and never replaced, so all calls on one BaseBLL go to the same
        /// BaseDAL, while separate BaseBLL objects never share one.
        /// </summary>
        BaseDAL dal = new BaseDAL();

        public object InsertByEntity(object obj)
        {
            // Fixes IsUseTransaction to false, so this equals calling the two-argument overload
            // with false.
            return dal.InsertByEntity(obj, false);
        }

        public object InsertByEntity(object obj, bool IsUseTransaction)
        {
            return dal.InsertByEntity(obj, IsUseTransaction);
        }

        public object InsertByEntity(object obj, bool IsUseTransaction, SQLHelper SqlHelper)
        {
            return dal.InsertByEntity(obj, IsUseTransaction, SqlHelper);
        }

        public void UpdateByEntity(object obj)
        {
            // Like the one-argument insert, this passes false for IsUseTransaction.
            dal.UpdateByEntity(obj, false);
        }

        public void UpdateByEntity(object obj, bool IsUseTransaction)
        {
            dal.UpdateByEntity(obj, IsUseTransaction);
        }

        public void UpdateByEntity(object obj, bool IsUseTransaction, SQLHelper SqlHelper)
        {
            dal.UpdateByEntity(obj, IsUseTransaction, SqlHelper);
        }
        /// <summary>
        /// Passes the key column name and value alongside the entity, in the same order BaseDAL
        /// receives them.
        /// </summary>
        public void UpdateByEntity(object obj, bool IsUseTransaction, string IdField, string IdValue, SQLHelper SqlHelper)
        {
            dal.UpdateByEntity(obj, IsUseTransaction, IdField, IdValue, SqlHelper);
        }

        public void DeleteByEntity(object obj)
        {
            // Unlike insert and update, delete takes no transaction flag; the only variant is the
            // one with a SqlHelper below.
            dal.DeleteByEntity(obj);
        }

        public void DeleteByEntity(object obj, SQLHelper SqlHelper)
        {
            dal.DeleteByEntity(obj, SqlHelper);
        }

        public void DeleteById(string TableName, string IdField, string IdValue)
        {
            // TableName, IdField and IdValue reach BaseDAL as given; this class does no checking
            // of them.
            dal.DeleteById(TableName, IdField, IdValue);
        }

        public void DeleteById(string TableName, string IdField, string IdValue, SQLHelper SqlHelper)
        {
            dal.DeleteById(TableName, IdField, IdValue, SqlHelper);
        }

        public void DeleteByFilter(string TableName, string strWhere)
        {
            dal.DeleteByFilter(TableName, strWhere);
        }

        public void DeleteByFilter(string TableName, string strWhere, SQLHelper SqlHelper)
        {
            dal.DeleteByFilter(TableName, strWhere, SqlHelper);
        }

        public T GetEntityById<T>(string Id)
        {
            return dal.GetEntityById<T>(Id);
        }

        public T GetEntityById<T>(string Id, SQLHelper SqlHelper)
        {
            return dal.GetEntityById<T>(Id, SqlHelper);
        }

        public T GetEntityByField<T>(string IdField, string IdValue)
        {
            return dal.GetEntityByField<T>(IdField, IdValue);
        }

        public T GetEntityByField<T>(string IdField, string IdValue, SQLHelper SqlHelper)
        {
            return dal.GetEntityByField<T>(IdField, IdValue, SqlHelper);
        }

        public List<T> GetListByFilter<T>(string SqlFilter)
        {
            // Calls BaseDAL's one-argument overload rather than the ordered overload with default
            // order values.
            return dal.GetListByFilter<T>(SqlFilter);
        }

        public List<T> GetListByFilter<T>(string SqlFilter, string OrderColumn, string OrderType)
        {
            return dal.GetListByFilter<T>(SqlFilter, OrderColumn, OrderType);
        }

        public List<T> GetListByFilter<T>(string SqlFilter, string OrderColumn, string OrderType, SQLHelper SqlHelper)
        {
            return dal.GetListByFilter<T>(SqlFilter, OrderColumn, OrderType, SqlHelper);
        }

        public List<T> GetListByField<T>(string IdField, string IdValue)
        {
            return dal.GetListByField<T>(IdField, IdValue);
        }

        public List<T> GetListByField<T>(string IdField, string IdValue, SQLHelper SqlHelper)
        {
            return dal.GetListByField<T>(IdField, IdValue, SqlHelper);
        }

        public List<T> GetListByDataTable<T>(DataTable dt)
        {
            // Has no SqlHelper overload, unlike the other list queries.
            return dal.GetListByDataTable<T>(dt);
        }

        public List<T> GetAllList<T>(string OrderColumn, string OrderType)
        {
            return dal.GetAllList<T>(OrderColumn, OrderType);
        }

        public List<T> GetAllList<T>(string OrderColumn, string OrderType, SQLHelper SqlHelper)
        {
            return dal.GetAllList<T>(OrderColumn, OrderType, SqlHelper);
        }

        public T GetEntityFirst<T>(string OrderColumn, string OrderType)
        {
            // Ordering comes only from OrderColumn and OrderType here, since this overload has no
            // SqlFilter.
            return dal.GetEntityFirst<T>(OrderColumn, OrderType);
        }

        public T GetEntityFirst<T>(string OrderColumn, string OrderType, string SqlFilter)
        {
            return dal.GetEntityFirst<T>(OrderColumn, OrderType, SqlFilter);
        }

        public T GetEntityFirst<T>(string OrderColumn, string OrderType, string SqlFilter, SQLHelper SqlHelper)
        {
            return dal.GetEntityFirst<T>(OrderColumn, OrderType, SqlFilter, SqlHelper);
        }

        public string DataTableToTmpTable(DataTable dt, SQLHelper sqlhelper)
        {
            // Has no overload without a SqlHelper, so the caller must supply the helper; the
            // returned string is whatever BaseDAL gives back.
            return dal.DataTableToTmpTable(dt, sqlhelper);
        }

        public DataTable CreateTable<T>()
        {
            return dal.CreateTable<T>();
        }

        public DataTable ConvertToDataTable<T>(List<T> list)
        {
            return dal.ConvertToDataTable<T>(list);
        }

        public void TryTran(Action<SQLHelper, BaseDAL> act)
        {
            // The callback receives a SQLHelper and a BaseDAL supplied by BaseDAL.TryTran; when
            // and how it runs is decided there, not here.
            dal.TryTran(act);
        }
    }
}
