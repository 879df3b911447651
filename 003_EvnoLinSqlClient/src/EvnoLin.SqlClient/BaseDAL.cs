/*
 * Maps plain objects to SQL Server tables by reflection. A type's short name is the table name and
 * its public properties are the columns. PKAttribute on the class names the key, and
 * FieldAttribute on a property can exclude that property. Inserts and updates build parameterized
 * statements from property values, then treat every List`1 property as a child table, recursing
 * level by level so each child receives its parent's key. Reads build SELECT text and turn the
 * resulting DataTable into entities through GetListByDataTable. Overloads without a SQLHelper
 * create one per call; passing one, as TryTran does, lets several calls share a connection and
 * transaction.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace EvnoLin.SqlClient
{
    /// <summary>
    /// Keeps no fields; every method works only through its arguments and the SQLHelper it is given
    /// or creates, so all shared state lives in that helper.
    /// </summary>
    public class BaseDAL
    {

        /// <summary>
        /// 实体类添加方法
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object InsertByEntity(object obj)
        {
            // Goes through the two-argument overload, which supplies a new SQLHelper of its own.
            return InsertByEntity(obj, false);//默认不启动事务
        }

        public object InsertByEntity(object obj, bool IsUseTransaction)
        {
            // To run inside a caller's transaction, use the overload that takes a SQLHelper
            // instead of this one.
            SQLHelper SqlHelper = new SQLHelper();
            return InsertByEntity(obj, IsUseTransaction, SqlHelper);
        }

        /// <summary>
        /// Inserts the entity, then recursively inserts every List`1 property as rows of child
        /// tables, all through the same SqlHelper. Returns the SCOPE_IDENTITY value when the key is
        /// an identity column, and otherwise the value of the key property itself. With
        /// IsUseTransaction set, the whole tree is committed or rolled back as one unit.
        /// </summary>
        public object InsertByEntity(object obj, bool IsUseTransaction, SQLHelper SqlHelper)
        {
            if (obj == null)
            {
                throw new Exception("保存的数据不能为Null");
            }
            StringBuilder SqlString = new StringBuilder();
            #region 构建基础部分
            // Type.Name is the short name, so a class Order in any namespace targets the table
            // [Order].
            string ObjName = obj.GetType().Name;
            SqlString.Length = 0;
            SqlString.AppendLine("INSERT INTO [" + ObjName + "] ");
            // PkColumn is used below without a null check, so the entity's class has to carry a
            // PKAttribute.
            PKAttribute PkColumn = GetPKColumn(obj);
            // Stays empty unless the key is an identity. An empty value keeps the key column in
            // the INSERT and, further down, skips the SCOPE_IDENTITY query.
            string InsertID = "";
            if (PkColumn.IsIdentity)
            {
                InsertID = PkColumn.PKField;
            }
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            SqlParameterList sqlparams = new SqlParameterList();
            #endregion
            // BeginTransaction runs before the try, so if it throws, the catch below and its
            // rollback are never reached.
            if (IsUseTransaction)
            {
                SqlHelper.BeginTransaction();//启动事务
            }
            try
            {
                #region 执行主表添加操作
                // The same property array drives both passes: columns first, then child lists.
                PropertyInfo[] infos = obj.GetType().GetProperties();
                foreach (PropertyInfo info in infos)
                {
                    // Uses short type names. List<OrderLine> gives "List`1" and is held back for
                    // the child pass, while int? gives "Nullable`1" and is treated as an ordinary
                    // column.
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (!Type.Contains("List`1"))
                    {
                        // Compared case-insensitively, so an identity named ID also skips a
                        // property called Id.
                        string PropertyName = info.Name;
                        //过滤自增列
                        if (InsertID.ToLower() != PropertyName.ToLower())
                        {
                            //过滤其他不对应数据库的字段
                            if (IsDBField(info))
                            {
                                #region 构建插入
                                object PropertyValue = info.GetValue(obj, null);
                                // sb1 and sb2 grow in step, so the nth column matches the nth
                                // parameter. Example: Id as identity plus Name and Qty give
                                // ([Name],[Qty]) VALUES (@Name,@Qty).
                                if (sb1.Length == 0)
                                {
                                    sb1.AppendLine("[" + PropertyName + "]");
                                }
                                else
                                {
                                    sb1.AppendLine(",[" + PropertyName + "]");
                                }
                                if (sb2.Length == 0)
                                {
                                    sb2.AppendLine("@" + PropertyName);
                                }
                                else
                                {
                                    sb2.AppendLine(",@" + PropertyName);
                                }
                                // A null value becomes DBNull.Value, and a plain DateTime equal to
                                // DateTime.MinValue, the default of an unset field, is also stored
                                // as NULL. A DateTime? property has the type name Nullable`1, so
                                // it takes the first branch and only a null value becomes NULL.
                                if ((!(Type == "DateTime")
                                && PropertyValue != null)
                                || (Type == "DateTime" && Convert.ToDateTime(PropertyValue) != DateTime.MinValue))

                                {
                                    sqlparams.Add("@" + PropertyName, PropertyValue);
                                }
                                else
                                {
                                    sqlparams.Add("@" + PropertyName, DBNull.Value);
                                }
                                #endregion
                            }
                        }
                    }
                }
                SqlString.AppendLine("(");
                SqlString.AppendLine(sb1.ToString());
                SqlString.AppendLine(")");
                SqlString.AppendLine("VALUES");
                SqlString.AppendLine("(");
                SqlString.AppendLine(sb2.ToString());
                SqlString.AppendLine(")");
                object ID = null;
                if (InsertID != "")
                {
                    // Appended to the same batch so SCOPE_IDENTITY reports the identity created by
                    // this INSERT. SQL Server types that value as numeric; InsertChildEntity runs
                    // it through Convert.ToInt32 before assigning it to a key property.
                    SqlString.AppendLine(";SELECT SCOPE_IDENTITY()");
                    ID = SqlHelper.ExecuteScalar(SqlString.ToString(), sqlparams);
                }
                else
                {
                    // Without an identity nothing is read back; ID stays null and the key is taken
                    // from the entity at the end.
                    SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);
                }


                #endregion
                #region 执行子表添加操作
                // Children are inserted only after the parent row exists, so they can receive its
                // new identity. A List`1 property whose FieldAttribute has IsDBField false is
                // skipped.
                foreach (PropertyInfo info in infos)
                {
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (Type.Contains("List`1") && IsDBField(info))
                    {
                        object tem = info.GetValue(obj, null);
                        // The parent's identity column name doubles as the foreign-key property
                        // name in the child. Example: if Order gets identity OrderID 57, each
                        // child item with an OrderID property receives 57 before its own INSERT.
                        // When the parent has no identity, InsertID is empty and no key is copied.
                        InsertChildEntity(tem, SqlHelper, InsertID, ID);
                    }
                }
                #endregion
                // Committed only after every child level succeeds, so parent and children are
                // stored or rolled back together.
                if (IsUseTransaction)
                {
                    SqlHelper.CommitTransaction();//提交事务
                }
                // When the key is not an identity, the caller already supplied it, so it is read
                // back from the entity's PK property.
                if (ID == null || !PkColumn.IsIdentity)
                {
                    //如果主键是自动生成的，则不进行查找，否则出现exception
                    PropertyInfo pi = obj.GetType().GetProperty(PkColumn.PKField);
                    ID = pi.GetValue(obj, null);
                }
                return ID;
            }
            catch (Exception ex)
            {
                // Only a transaction begun by this call is rolled back here; when the caller owns
                // the transaction on a shared SqlHelper, handling it is left to the caller.
                if (IsUseTransaction)
                {
                    SqlHelper.RollbackTransaction();//回滚事务
                }
                throw ex;//抛出异常
            }

        }


        /// <summary>
        /// 子表增加
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="sqlHelper"></param>
        public void InsertChildEntity(object obj, SQLHelper SqlHelper, string IDENTITY_FK, object MainID)
        {
            // Inserts each item of a child list and recurses into that item's own lists.
            // IDENTITY_FK and MainID carry the parent's identity column name and new key. A null
            // list, as from an unset property, does nothing.
            if (obj == null)
            {
                return;
            }
            StringBuilder SqlString = new StringBuilder();
            IEnumerable collection = obj as IEnumerable;
            // Each item is resolved by its runtime type, so the table, key attribute and columns
            // are looked up per item.
            foreach (object model in collection)
            {
                #region 构建基础部分
                // SqlString is shared across items, so it is emptied before each statement is
                // built.
                SqlString.Length = 0;
                SqlString.AppendLine("INSERT INTO [" + model.GetType().Name + "] ");
                PKAttribute PkColumn = GetPKColumn(model);
                string InsertID = "";
                if (PkColumn.IsIdentity)
                {
                    InsertID = PkColumn.PKField;
                }
                StringBuilder sb1 = new StringBuilder();
                StringBuilder sb2 = new StringBuilder();
                SqlParameterList sqlparams = new SqlParameterList();
                #endregion
                #region 执行子表添加操作
                PropertyInfo[] infos = model.GetType().GetProperties();
                foreach (PropertyInfo info in infos)
                {
                    // Set before the values are read below, so the INSERT carries the parent key.
                    // Convert.ToInt32 turns a numeric SCOPE_IDENTITY such as 57 into int 57, so
                    // the matching property has to accept an int.
                    if (IDENTITY_FK != ""
                    && MainID != null
                    && info.Name == IDENTITY_FK)
                    {
                        info.SetValue(model, Convert.ToInt32(MainID), null);
                    }
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (!Type.Contains("List`1"))
                    {
                        string PropertyName = info.Name;
                        //过滤自增列
                        if (InsertID.ToLower() != PropertyName.ToLower())
                        {
                            //过滤其他不对应数据库的字段
                            if (IsDBField(info))
                            {
                                #region 构建插入
                                object PropertyValue = info.GetValue(model, null);
                                if (sb1.Length == 0)
                                {
                                    sb1.AppendLine("[" + PropertyName + "]");
                                }
                                else
                                {
                                    sb1.AppendLine(",[" + PropertyName + "]");
                                }
                                if (sb2.Length == 0)
                                {
                                    sb2.AppendLine("@" + PropertyName);
                                }
                                else
                                {
                                    sb2.AppendLine(",@" + PropertyName);
                                }
                                if ((!(Type == "DateTime")
                                && PropertyValue != null)
                                || (Type == "DateTime" && Convert.ToDateTime(PropertyValue) != DateTime.MinValue))
                                {
                                    sqlparams.Add("@" + PropertyName, PropertyValue);
                                }
                                else
                                {
                                    sqlparams.Add("@" + PropertyName, DBNull.Value);
                                }
                                #endregion
                            }
                        }
                    }
                }
                SqlString.AppendLine("(");
                SqlString.AppendLine(sb1.ToString());
                SqlString.AppendLine(")");
                SqlString.AppendLine("VALUES");
                SqlString.AppendLine("(");
                SqlString.AppendLine(sb2.ToString());
                SqlString.AppendLine(")");
                object ID = null;
                if (InsertID != "")
                {
                    SqlString.AppendLine(";SELECT SCOPE_IDENTITY()");
                    // This child's own identity becomes MainID for its children.
                    ID = SqlHelper.ExecuteScalar(SqlString.ToString(), sqlparams);
                }
                else
                {
                    SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);
                }
                //递归查询子子表
                foreach (PropertyInfo info in infos)
                {
                    // Grandchildren get this item's identity column name and key. When the item
                    // has no identity, InsertID is empty and no key is passed down.
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (Type.Contains("List`1") && IsDBField(info))
                    {
                        object tem = info.GetValue(model, null);
                        InsertChildEntity(tem, SqlHelper, InsertID, ID);
                    }
                }
                #endregion
            }//END FOREACH
        }


        /// <summary>
        /// 根据实体类类型更新
        /// </summary>
        /// <param name="obj"></param>
        public void UpdateByEntity(object obj)
        {
            UpdateByEntity(obj, false);//不调用事务
        }

        public void UpdateByEntity(object obj, bool IsUseTransaction)
        {
            SQLHelper SqlHelper = new SQLHelper();
            UpdateByEntity(obj, IsUseTransaction, SqlHelper);
        }

        /// <summary>
        /// Updates the row whose primary key matches the entity's PK property, then replaces each
        /// child list through UpdateChildEntity, keyed by that same primary key. Every other
        /// database column is written, and null values are written as NULL, so unset properties
        /// overwrite stored values.
        /// </summary>
        public void UpdateByEntity(object obj, bool IsUseTransaction, SQLHelper SqlHelper)
        {
            if (obj == null)
            {
                throw new Exception("更新的数据不能为Null");
            }
            StringBuilder SqlString = new StringBuilder();
            #region 构建基础部分
            string ObjName = obj.GetType().Name;
            SqlString.Length = 0;
            SqlString.AppendLine("UPDATE [" + ObjName + "] SET ");
            //获取更新的条件字段，必须是主键
            PKAttribute PkColumn = GetPKColumn(obj);
            string PkName = PkColumn.PKField;
            PropertyInfo keyInfo = obj.GetType().GetProperty(PkName);
            // ToString is called directly, so the key property must be non-null. This string form
            // is what child deletes and foreign keys are matched against.
            string keyValue = keyInfo.GetValue(obj, null).ToString();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            SqlParameterList sqlparams = new SqlParameterList();
            #endregion

            if (IsUseTransaction)
            {
                SqlHelper.BeginTransaction();//启动事务
            }
            try
            {

                PropertyInfo[] infos = obj.GetType().GetProperties();
                foreach (PropertyInfo info in infos)
                {

                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (!Type.Contains("List`1") && IsDBField(info))
                    {
                        string PropertyName = info.Name;
                        object PropertyValue = info.GetValue(obj, null);
                        if (PkName.ToLower() == PropertyName.ToLower())
                        {
                            // The key goes to the WHERE clause whatever its position among the
                            // properties. Example: Order {OrderID=5, Name="A", Note=null} gives
                            // UPDATE [Order] SET [Name]=@Name ,[Note]=@Note WHERE
                            // [OrderID]=@OrderID, with @Note bound to DBNull.
                            sb2.AppendLine("WHERE [" + PropertyName + "]=@" + PropertyName);
                            sqlparams.Add("@" + PropertyName, PropertyValue);
                        }
                        else
                        {
                            if (sb1.Length == 0)
                            {
                                sb1.AppendLine("[" + PropertyName + "]=@" + PropertyName);
                            }
                            else
                            {
                                sb1.AppendLine(",[" + PropertyName + "]=@" + PropertyName);
                            }

                            if ((!(Type == "DateTime")
                                && PropertyValue != null)
                                || (Type == "DateTime" && Convert.ToDateTime(PropertyValue) != DateTime.MinValue))

                            {
                                sqlparams.Add("@" + PropertyName, PropertyValue);
                            }
                            else
                            {
                                sqlparams.Add("@" + PropertyName, DBNull.Value);
                            }
                        }
                    }

                }
                // Because the two parts are collected in separate builders, SET always precedes
                // WHERE in the text.
                SqlString.AppendLine(sb1.ToString());
                SqlString.AppendLine(sb2.ToString());

                SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);


                //更新子表
                foreach (PropertyInfo info in infos)
                {
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (Type.Contains("List`1") && IsDBField(info))
                    {
                        object tem = info.GetValue(obj, null);
                        // Each child table is cleared of rows whose column named like the parent
                        // key equals keyValue, then refilled from the list.
                        UpdateChildEntity(tem, SqlHelper, PkName, keyValue);
                    }
                }


                if (IsUseTransaction)
                {
                    SqlHelper.CommitTransaction();//提交事务
                }

            }
            catch (Exception ex)
            {
                if (IsUseTransaction)
                {
                    SqlHelper.RollbackTransaction();//回滚事务
                }
                throw ex;//抛出异常
            }
        }

        /// <summary>
        /// Matches the row on IdField = IdValue instead of the entity's key. The key is dropped
        /// from SET only when it is an identity that is not itself IdField. Child lists are still
        /// replaced using the entity's own PK name and value, not IdField.
        /// </summary>
        public void UpdateByEntity(object obj, bool IsUseTransaction, string IdField, string IdValue, SQLHelper SqlHelper)
        {
            if (obj == null)
            {
                throw new Exception("更新的数据不能为Null");
            }
            StringBuilder SqlString = new StringBuilder();
            #region 构建基础部分
            string ObjName = obj.GetType().Name;
            SqlString.Length = 0;
            SqlString.AppendLine("UPDATE [" + ObjName + "] SET ");
            //获取更新的条件字段，必须是主键
            PKAttribute PkColumn = GetPKColumn(obj);
            string InsertID = "";
            string PkName = PkColumn.PKField;
            PropertyInfo keyInfo = obj.GetType().GetProperty(PkName);
            string keyValue = keyInfo.GetValue(obj, null).ToString();
            if (PkColumn.IsIdentity)
            {
                InsertID = PkColumn.PKField;
            }
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            SqlParameterList sqlparams = new SqlParameterList();
            #endregion
            if (IsUseTransaction)
            {
                SqlHelper.BeginTransaction();//启动事务
            }
            try
            {

                PropertyInfo[] infos = obj.GetType().GetProperties();
                foreach (PropertyInfo info in infos)
                {

                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (!Type.Contains("List`1"))
                    {
                        // Example: IdField "Code" with IdValue "X1" yields WHERE [Code]=@Code. A
                        // non-identity key such as OrderID then appears in SET like any other
                        // column.
                        string PropertyName = info.Name;
                        //过滤自增列（更新条件字段除外）
                        if (InsertID.ToLower() != PropertyName.ToLower() || IdField.ToLower() == PropertyName.ToLower())
                        {
                            //过滤其他不对应数据库的字段
                            if (IsDBField(info))
                            {
                                object PropertyValue = info.GetValue(obj, null);
                                if (IdField.ToLower() == PropertyName.ToLower())
                                {
                                    sb2.AppendLine("WHERE [" + PropertyName + "]=@" + PropertyName);
                                    // The parameter gets IdValue, not the property's current
                                    // value, so the entity's own Code is ignored for matching.
                                    sqlparams.Add("@" + PropertyName, IdValue);
                                }
                                else
                                {
                                    if (sb1.Length == 0)
                                    {
                                        sb1.AppendLine("[" + PropertyName + "]=@" + PropertyName);
                                    }
                                    else
                                    {
                                        sb1.AppendLine(",[" + PropertyName + "]=@" + PropertyName);
                                    }

                                    if ((!(Type == "DateTime")
                                        && PropertyValue != null)
                                        || (Type == "DateTime" && Convert.ToDateTime(PropertyValue) != DateTime.MinValue))

                                    {
                                        sqlparams.Add("@" + PropertyName, PropertyValue);
                                    }
                                    else
                                    {
                                        sqlparams.Add("@" + PropertyName, DBNull.Value);
                                    }
                                }
                            }
                        }
                    }

                }
                SqlString.AppendLine(sb1.ToString());
                SqlString.AppendLine(sb2.ToString());

                SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);
                //更新子表
                foreach (PropertyInfo info in infos)
                {
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (Type.Contains("List`1") && IsDBField(info))
                    {
                        object tem = info.GetValue(obj, null);
                        UpdateChildEntity(tem, SqlHelper, PkColumn.PKField, keyValue);
                    }
                }


                if (IsUseTransaction)
                {
                    SqlHelper.CommitTransaction();//提交事务
                }

            }
            catch (Exception ex)
            {
                if (IsUseTransaction)
                {
                    SqlHelper.RollbackTransaction();//回滚事务
                }

                throw ex;//抛出异常
            }
        }
        /// <summary>
        /// 子表更新，先删再插
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="SqlHelper"></param>
        /// <param name="IdField"></param>
        /// <param name="IdValue"></param>
        public void UpdateChildEntity(object obj, SQLHelper SqlHelper, string IdField, string IdValue)
        {
            // Replaces a child list by deleting every row of the child table whose IdField equals
            // IdValue. It then inserts each item with IdField set to IdValue, recursing into the
            // items' own lists. A null list changes nothing, while an empty list still runs the
            // delete at the end.
            if (obj == null)
            {
                return;
            }
            StringBuilder SqlString = new StringBuilder();
            IEnumerable collection = obj as IEnumerable;
            int i = 0;
            foreach (object model in collection)
            {
                // The child table name is only known from an item's runtime type, so the delete
                // waits for the first item and runs once.
                if (i == 0)  //只执行一次同主表关联的删除操作
                {
                    DeleteById(model.GetType().Name, IdField, IdValue, SqlHelper);
                    i++;
                }
                string TableName = model.GetType().Name;
                #region 构建基础部分
                SqlString.Length = 0;
                SqlString.AppendLine("INSERT INTO [" + model.GetType().Name + "] ");
                PKAttribute PkColumn = GetPKColumn(model);
                string InsertID = "";
                string PkName = PkColumn.PKField;
                PropertyInfo keyInfo = model.GetType().GetProperty(PkName);
                // Read before the INSERT and must be non-null. When the item has no identity, this
                // is the key handed to grandchildren.
                string keyValue = keyInfo.GetValue(model, null).ToString();
                if (PkColumn.IsIdentity)
                {
                    InsertID = PkColumn.PKField;
                }
                StringBuilder sb1 = new StringBuilder();
                StringBuilder sb2 = new StringBuilder();
                SqlParameterList sqlparams = new SqlParameterList();
                #endregion
                #region 执行子表添加操作
                PropertyInfo[] infos = model.GetType().GetProperties();
                foreach (PropertyInfo info in infos)
                {
                    if (IdField != ""
                    && IdValue != null
                    && info.Name == IdField)
                    {
                        // Convert.ChangeType turns the string key into the property's type, for
                        // example "5" into int 5 for an int OrderID.
                        info.SetValue(model, Convert.ChangeType(IdValue, info.PropertyType), null);
                    }
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (!Type.Contains("List`1"))
                    {
                        string PropertyName = info.Name;
                        //过滤自增列
                        if (InsertID.ToLower() != PropertyName.ToLower())
                        {
                            //过滤其他不对应数据库的字段
                            if (IsDBField(info))
                            {
                                #region 构建插入
                                object PropertyValue = info.GetValue(model, null);
                                if (sb1.Length == 0)
                                {
                                    sb1.AppendLine("[" + PropertyName + "]");
                                }
                                else
                                {
                                    sb1.AppendLine(",[" + PropertyName + "]");
                                }
                                if (sb2.Length == 0)
                                {
                                    sb2.AppendLine("@" + PropertyName);
                                }
                                else
                                {
                                    sb2.AppendLine(",@" + PropertyName);
                                }
                                if ((!(Type == "DateTime")
                                    && PropertyValue != null)
                                    || (Type == "DateTime" && Convert.ToDateTime(PropertyValue) != DateTime.MinValue))

                                {
                                    sqlparams.Add("@" + PropertyName, PropertyValue);
                                }
                                else
                                {
                                    sqlparams.Add("@" + PropertyName, DBNull.Value);
                                }
                                #endregion
                            }
                        }
                    }
                }
                SqlString.AppendLine("(");
                SqlString.AppendLine(sb1.ToString());
                SqlString.AppendLine(")");
                SqlString.AppendLine("VALUES");
                SqlString.AppendLine("(");
                SqlString.AppendLine(sb2.ToString());
                SqlString.AppendLine(")");
                object ID = null;
                if (InsertID != "")
                {
                    SqlString.AppendLine(";SELECT SCOPE_IDENTITY()");
                    ID = SqlHelper.ExecuteScalar(SqlString.ToString(), sqlparams);
                }
                else
                {
                    SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);
                    // Unlike in InsertChildEntity, a non-identity item passes its own key down, so
                    // its grandchildren are still deleted and re-keyed.
                    ID = keyValue;
                }
                //递归查询子子表
                foreach (PropertyInfo info in infos)
                {
                    string Type = info.PropertyType.Name;
                    //过滤查找条件、子表信息
                    if (Type.Contains("List`1") && IsDBField(info))
                    {
                        object tem = info.GetValue(model, null);
                        // Grandchildren are matched on this item's key property name, and the key
                        // is passed as text, for example identity 12 as "12".
                        UpdateChildEntity(tem, SqlHelper, PkName, ID.ToString());
                    }
                }
                #endregion
            }//END FOREACH
            if (i == 0)  //子表为空时，同样删除同主表关联的旧记录
            {
                // With no items the loop never ran, so the table name comes from the list's
                // generic argument. An empty List<OrderLine> still issues DELETE [OrderLine] WHERE
                // [OrderID]=@OrderID.
                DeleteById(obj.GetType().GetGenericArguments()[0].Name, IdField, IdValue, SqlHelper);
            }
        }


        /// <summary>
        /// 根据实体类删除
        /// </summary>
        /// <param name="obj"></param>
        public void DeleteByEntity(object obj)
        {
            SQLHelper SqlHelper = new SQLHelper();
            DeleteByEntity(obj, SqlHelper);
        }

        /// <summary>
        /// Deletes the row whose primary key equals the entity's PK property value. It begins no
        /// transaction of its own.
        /// </summary>
        public void DeleteByEntity(object obj, SQLHelper SqlHelper)
        {
            if (obj == null)
            {
                throw new Exception("保存的数据不能为Null");
            }
            #region 构建基础部分
            StringBuilder SqlString = new StringBuilder();
            string ObjName = obj.GetType().Name;
            SqlString.Length = 0;
            SqlString.AppendLine("DELETE [" + ObjName + "] ");
            //获取更新的条件字段，必须是主键
            PKAttribute PkColumn = GetPKColumn(obj);
            string PkName = PkColumn.PKField;
            StringBuilder sb2 = new StringBuilder();
            SqlParameterList sqlparams = new SqlParameterList();
            #endregion
            try
            {
                PropertyInfo[] infos = obj.GetType().GetProperties();
                foreach (PropertyInfo info in infos)
                {
                    string PropertyName = info.Name;
                    // The first property matching the key name, compared case-insensitively,
                    // supplies the WHERE clause and ends the search.
                    if (PkName.ToLower() == PropertyName.ToLower())
                    {
                        object PropertyValue = info.GetValue(obj, null);
                        sb2.AppendLine("WHERE [" + PropertyName + "]=@" + PropertyName);
                        sqlparams.Add("@" + PropertyName, PropertyValue);
                        break;
                    }
                }
                SqlString.AppendLine(sb2.ToString());
                SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);

            }
            catch (Exception ex)
            {
                throw ex;//抛出异常
            }
        }



        /// <summary>
        /// 根据给定表名、字段名和值，删除对应的记录
        /// 此方法应该小心使用
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="IdField"></param>
        /// <param name="IdValue"></param>
        public void DeleteById(string TableName, string IdField, string IdValue)
        {
            // Uses its own SQLHelper. Only IdValue is passed as a parameter; the table and field
            // names are placed in the text inside brackets.
            SQLHelper SqlHelper = new SQLHelper();
            #region 构建基础部分
            StringBuilder SqlString = new StringBuilder();
            SqlString.AppendLine("DELETE [" + TableName + "] WHERE [" + IdField + "]=@" + IdField);
            SqlParameterList sqlparams = new SqlParameterList();
            sqlparams.Add("@" + IdField, IdValue);
            #endregion

            SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);
        }


        /// <summary>
        /// 根据给定表名、字段名和值，删除对应的记录
        /// 此方法应该小心使用
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="IdField"></param>
        /// <param name="IdValue"></param>
        public void DeleteById(string TableName, string IdField, string IdValue, SQLHelper SqlHelper)
        {
            #region 构建基础部分
            StringBuilder SqlString = new StringBuilder();
            // Builds the same statement as the overload above but runs it through the caller's
            // helper, as UpdateChildEntity does when clearing child rows.
            SqlString.AppendLine("DELETE [" + TableName + "] WHERE [" + IdField + "]=@" + IdField);
            SqlParameterList sqlparams = new SqlParameterList();
            sqlparams.Add("@" + IdField, IdValue);
            #endregion

            SqlHelper.ExecuteNonQuery(SqlString.ToString(), sqlparams);
        }

        /// <summary>
        /// 根据给定条件，删除对应的记录
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="strWhere"></param>
        public void DeleteByFilter(string TableName, string strWhere)
        {
            SQLHelper SqlHelper = new SQLHelper();
            #region 构建基础部分
            StringBuilder SqlString = new StringBuilder();
            // strWhere is appended verbatim, so it must carry its own WHERE keyword, for example
            // "WHERE [Status]=0". An empty string leaves a DELETE with no condition, which removes
            // every row.
            SqlString.AppendLine("DELETE [" + TableName + "] "+strWhere);
            #endregion

            SqlHelper.ExecuteNonQuery(SqlString.ToString());
        }


        /// <summary>
        /// 根据给定条件，删除对应的记录
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="strWhere"></param>
        public void DeleteByFilter(string TableName, string strWhere, SQLHelper SqlHelper)
        {
            #region 构建基础部分
            StringBuilder SqlString = new StringBuilder();
            // Builds the same text as above and runs it on the caller's helper.
            SqlString.AppendLine("DELETE [" + TableName + "] " + strWhere);
            #endregion

            SqlHelper.ExecuteNonQuery(SqlString.ToString());
        }


        /// <summary>
        /// 获取对象类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Id"></param>
        /// <returns></returns>
        public T GetEntityById<T>(string Id)
        {
            SQLHelper SqlHelper = new SQLHelper();
            return this.GetEntityById<T>(Id, SqlHelper);
        }

        /// <summary>
        /// 获取对象类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Id"></param>
        /// <returns></returns>
        public T GetEntityById<T>(string Id, SQLHelper SqlHelper)
        {
            // T needs a public parameterless constructor. The instance supplies the PKAttribute
            // and, when no row matches, is returned as is, so a miss yields a fresh unsaved T
            // rather than null as in GetEntityByField.
            List<T> Result = new List<T>();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            PKAttribute PkColumn = GetPKColumn(instance);
            string PkFiled = PkColumn.PKField;
            StringBuilder SqlString = new StringBuilder();
            SqlString.AppendLine("SELECT * FROM [" + type.Name + "]");
            SqlString.AppendLine("WHERE [" + PkFiled + "]=@" + PkFiled);
            SqlParameterList sqlparams = new SqlParameterList();
            // The key is sent as VarChar whatever its column type; SQL Server converts it when
            // comparing with the key column.
            sqlparams.Add("@" + PkFiled, Id, SqlDbType.VarChar);
            DataTable dt = SqlHelper.ExecuteDataTable(SqlString.ToString(), sqlparams);
            Result = GetListByDataTable<T>(dt);
            if (Result.Count > 0)
            {
                return Result[0];
            }
            return (T)instance;
        }

        /// <summary>
        /// 根据字段类型获取对象类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="IdField"></param>
        /// <param name="IdValue"></param>
        /// <returns></returns>
        public T GetEntityByField<T>(string IdField, string IdValue)
        {
            SQLHelper SqlHelper = new SQLHelper();
            return this.GetEntityByField<T>(IdField, IdValue, SqlHelper);
        }

        /// <summary>
        /// 根据字段类型获取对象类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="IdField"></param>
        /// <param name="IdValue"></param>
        /// <returns></returns>
        public T GetEntityByField<T>(string IdField, string IdValue, SQLHelper SqlHelper)
        {
            List<T> Result = new List<T>();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            StringBuilder SqlString = new StringBuilder();
            // TOP 1 has no ORDER BY, so when several rows match, which one comes back is not
            // defined.
            SqlString.AppendLine("SELECT TOP 1 * FROM [" + type.Name + "]");
            SqlString.AppendLine("WHERE [" + IdField + "]=@" + IdField);
            SqlParameterList sqlparams = new SqlParameterList();
            sqlparams.Add("@" + IdField, IdValue, SqlDbType.VarChar);
            DataTable dt = SqlHelper.ExecuteDataTable(SqlString.ToString(), sqlparams);
            Result = GetListByDataTable<T>(dt);
            if (Result.Count > 0)
            {
                return Result[0];
            }
            return default(T);
        }


        /// <summary>
        /// 根据条件获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="SqlFilter">查询条件SQL，eg：AND [Name]='Test'</param>
        /// <returns></returns>
        public List<T> GetListByFilter<T>(string SqlFilter)
        {
            // Sorts by the key column; the empty OrderType leaves SQL Server's default ascending
            // order.
            SQLHelper SqlHelper = new SQLHelper();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            PKAttribute PkColumn = GetPKColumn(instance);
            string PkFiled = PkColumn.PKField;
            return this.GetListByFilter<T>(SqlFilter, PkFiled, "");
        }

        /// <summary>
        /// 根据条件获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="SqlFilter">查询条件SQL，eg：AND [Name]='Test'</param>
        /// <param name="OrderColumn">用于排序的属性，eg：AND [CreatedDateTime]</param>
        /// <param name="OrderType">ASC/DESC</param>
        /// <returns></returns>
        public List<T> GetListByFilter<T>(string SqlFilter, string OrderColumn, string OrderType)
        {
            SQLHelper SqlHelper = new SQLHelper();
            return this.GetListByFilter<T>(SqlFilter, OrderColumn, OrderType, SqlHelper);
        }

        /// <summary>
        /// 根据条件获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="SqlFilter">查询条件SQL，eg：AND [Name]='Test'</param>
        /// <param name="OrderColumn">用于排序的属性，eg：AND [CreatedDateTime]</param>
        /// <param name="OrderType">ASC/DESC</param>
        /// <returns></returns>
        public List<T> GetListByFilter<T>(string SqlFilter, string OrderColumn, string OrderType, SQLHelper SqlHelper)
        {
            List<T> Result = new List<T>();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            StringBuilder SqlString = new StringBuilder();
            SqlString.AppendLine("SELECT * FROM [" + type.Name + "]");
            // WHERE 1=1 lets SqlFilter begin with AND and lets an empty filter match every row.
            // Example: SqlFilter "AND [Name]='Test'", OrderColumn "Id" and OrderType "DESC" give
            // SELECT * FROM [T] WHERE 1=1 AND [Name]='Test' ORDER BY [Id] DESC.
            SqlString.AppendLine("WHERE 1=1 " + SqlFilter);
            // OrderColumn is wrapped in brackets, so it has to be a single bare column name.
            SqlString.AppendLine("ORDER BY [" + OrderColumn + "] " + OrderType);
            DataTable dt = SqlHelper.ExecuteDataTable(SqlString.ToString());
            Result = GetListByDataTable<T>(dt);
            return Result;
        }

        /// <summary>
        /// 根据条件获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="IdField"></param>
        /// <param name="IdValue"></param>
        /// <returns></returns>
        public List<T> GetListByField<T>(string IdField, string IdValue)
        {
            SQLHelper SqlHelper = new SQLHelper();
            return this.GetListByField<T>(IdField, IdValue, SqlHelper);
        }

        /// <summary>
        /// 根据条件获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="IdField"></param>
        /// <param name="IdValue"></param>
        /// <returns></returns>
        public List<T> GetListByField<T>(string IdField, string IdValue, SQLHelper SqlHelper)
        {
            List<T> Result = new List<T>();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            StringBuilder SqlString = new StringBuilder();
            SqlString.AppendLine("SELECT * FROM [" + type.Name + "]");
            SqlString.AppendLine("WHERE [" + IdField + "]=@" + IdField);
            SqlParameterList sqlparams = new SqlParameterList();
            // Every matching row is returned, in no defined order, since this query has no ORDER
            // BY.
            sqlparams.Add("@" + IdField, IdValue, SqlDbType.VarChar);
            DataTable dt = SqlHelper.ExecuteDataTable(SqlString.ToString(), sqlparams);
            Result = GetListByDataTable<T>(dt);
            return Result;
        }

        /// <summary>
        /// 获取所有列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="OrderColumn">用于排序的属性，eg：AND [CreatedDateTime]</param>
        /// <param name="OrderType">ASC/DESC</param>
        /// <returns></returns>
        public List<T> GetAllList<T>(string OrderColumn, string OrderType)
        {
            SQLHelper SqlHelper = new SQLHelper();
            return this.GetAllList<T>(OrderColumn, OrderType, SqlHelper);
        }
        /// <summary>
        /// 获取所有列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="OrderColumn">用于排序的属性，eg：AND [CreatedDateTime]</param>
        /// <param name="OrderType">ASC/DESC</param>
        /// <returns></returns>
        public List<T> GetAllList<T>(string OrderColumn, string OrderType, SQLHelper SqlHelper)
        {
            List<T> Result = new List<T>();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            StringBuilder SqlString = new StringBuilder();
            SqlString.AppendLine("SELECT * FROM [" + type.Name + "]");
            // There is no WHERE clause, so the whole table is loaded before conversion.
            SqlString.AppendLine("ORDER BY [" + OrderColumn + "] " + OrderType);
            DataTable dt = SqlHelper.ExecuteDataTable(SqlString.ToString());
            Result = GetListByDataTable<T>(dt);
            return Result;
        }


        /// <summary>
        /// 返回第一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="OrderColumn"></param>
        /// <param name="OrderType"></param>
        /// <returns></returns>
        public T GetEntityFirst<T>(string OrderColumn, string OrderType)
        {
            SQLHelper SqlHelper = new SQLHelper();
            // An empty filter makes the WHERE 1=1 clause match every row.
            return this.GetEntityFirst<T>(OrderColumn, OrderType, "", SqlHelper);
        }

        /// <summary>
        /// 根据条件返回第一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="OrderColumn"></param>
        /// <param name="OrderType"></param>
        /// <param name="SqlFilter"></param>
        /// <returns></returns>
        public T GetEntityFirst<T>(string OrderColumn, string OrderType, string SqlFilter)
        {
            SQLHelper SqlHelper = new SQLHelper();
            return this.GetEntityFirst<T>(OrderColumn, OrderType, SqlFilter, SqlHelper);
        }

        public T GetEntityFirst<T>(string OrderColumn, string OrderType, string SqlFilter, SQLHelper SqlHelper)
        {
            List<T> Result = new List<T>();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            StringBuilder SqlString = new StringBuilder();
            // TOP 1 applies to the ordered result, so this returns the first row of that ordering.
            // An empty result yields default(T), which is null for a class.
            SqlString.AppendLine("SELECT TOP 1 * FROM [" + type.Name + "]");
            SqlString.AppendLine("WHERE 1=1 " + SqlFilter);
            SqlString.AppendLine("ORDER BY [" + OrderColumn + "] " + OrderType);
            DataTable dt = SqlHelper.ExecuteDataTable(SqlString.ToString());
            Result = GetListByDataTable<T>(dt);
            if (Result.Count > 0)
            {
                return Result[0];
            }
            return default(T);
        }


        //获取主键列
        public PKAttribute GetPKColumn(object obj)
        {
            // Reads only the class's own attributes (inherit false) and casts the first one. An
            // entity class is therefore expected to carry PKAttribute as its only class attribute;
            // another attribute in that position makes the cast throw. A class with no attributes
            // gets null.
            if (obj.GetType().GetCustomAttributes(false).Length > 0)
            {
                PKAttribute PkColumn = (PKAttribute)obj.GetType().GetCustomAttributes(false)[0];
                return PkColumn;
            }
            return null;
        }


        //检测是否数据库字段
        public bool IsDBField(PropertyInfo info)
        {
            // A property with no attribute counts as a database column. Otherwise its first
            // attribute is cast to FieldAttribute, and IsDBField decides. List properties go
            // through this check too before being treated as child tables.
            if (info.GetCustomAttributes(false).Length > 0)
            {
                FieldAttribute Field = (FieldAttribute)info.GetCustomAttributes(false)[0];
                return Field.IsDBField;
            }
            return true;
        }

        /// <summary>
        /// Creates one T per row and copies every column whose name matches a public property.
        /// Columns with no matching property and DBNull cells are skipped, leaving the property at
        /// its constructor value. A failure on one property is swallowed, so a row is never dropped
        /// over a bad conversion but may come back partly filled. An empty table gives an empty
        /// list.
        /// </summary>
        public List<T> GetListByDataTable<T>(DataTable dt)
        {
            List<T> TS = new List<T>();
            Type type = typeof(T);
            object instance = Activator.CreateInstance(type);
            PropertyInfo[] infos = instance.GetType().GetProperties();

            foreach (DataRow dr in dt.Rows)
            {
                object iTS = Activator.CreateInstance(type);
                foreach (PropertyInfo info in infos)
                {
                    try
                    {
                        string Pro = info.Name;
                        if (dt.Columns.Contains(Pro))
                        {
                            PropertyInfo Prop = iTS.GetType().GetProperty(Pro);
                            if (Prop != null && dr[Pro] != DBNull.Value)
                            {
                                //列类型与属性类型不同时（如 bigint 列对 int 属性）先转换为属性类型
                                Type PropType = Nullable.GetUnderlyingType(Prop.PropertyType) ?? Prop.PropertyType;
                                // Enum properties get the raw cell value without conversion; if
                                // SetValue rejects it, the catch below leaves the property unset.
                                Prop.SetValue(iTS, PropType.IsEnum ? dr[Pro] : Convert.ChangeType(dr[Pro], PropType), null);
                            }
                        }
                    }
                    catch
                    { }
                }


                TS.Add((T)iTS);
            }
            return TS;
        }

        /// <summary>
        /// Creates a table under the name returned by sqlhelper.GetTempTable(), with one nullable
        /// column per DataTable column. It then bulk-copies all rows into that table and returns
        /// the name.
        /// </summary>
        public string DataTableToTmpTable(DataTable dt, SQLHelper sqlhelper)
        {
            StringBuilder sqlstr = new StringBuilder();
            string TableName = sqlhelper.GetTempTable();

            try
            {
                sqlstr.AppendLine("create table " + TableName);
                sqlstr.AppendLine("(");
                int i;
                // Example: columns Id (Int32) and Price (Decimal, holding 1.5 and 2.125) produce
                // [Id] int null, then ,[Price] Decimal(30,3) null on the next line.
                for (i = 0; i < dt.Columns.Count; i++)
                {
                    //写字段名
                    //写字段数据类型
                    string type = dt.Columns[i].DataType.ToString();
                    switch (type)
                    {
                        case "System.String": 		//要加方括弧，否则关键词(如dateif等)会出错
                            sqlstr.AppendLine("[" + dt.Columns[i].ColumnName + "] varchar(1000) null");
                            break;
                        case "System.Int16":
                        case "System.Int32":
                            sqlstr.AppendLine("[" + dt.Columns[i].ColumnName + "] int null");
                            break;
                        case "System.Int64":
                            sqlstr.AppendLine("[" + dt.Columns[i].ColumnName + "] bigint null");
                            break;
                        case "System.Single":
                        case "System.Decimal":
                        case "System.Double":
                            // Single, Decimal and Double all become Decimal with precision 30. The
                            // scale is the longest fractional part found in this column's data.
                            sqlstr.AppendLine("[" + dt.Columns[i].ColumnName + "] Decimal(30," + GetDecimalPalces(dt, dt.Columns[i].ColumnName) + ") null");

                            break;
                        case "System.DateTime":
                            sqlstr.AppendLine("[" + dt.Columns[i].ColumnName + "] datetime null");
                            break;
                        case "System.Byte[]":
                            sqlstr.AppendLine("[" + dt.Columns[i].ColumnName + "] image null");
                            break;
                        default:
                            sqlstr.AppendLine("[" + dt.Columns[i].ColumnName + "] varchar(1000) null");
                            break;
                    }

                    // Commas go between columns only, never after the last one.
                    if (i + 1 < dt.Columns.Count)
                    {
                        sqlstr.Append(",");
                    }
                }
                sqlstr.AppendLine(")");
                // Set false here and not restored, so the helper stays in that state for the bulk
                // copy and afterwards for the caller.
                sqlhelper.IsAutoClose = false;
                sqlhelper.ExecuteNonQuery(sqlstr.ToString());
                using (System.Data.SqlClient.SqlBulkCopy sqlBC = new System.Data.SqlClient.SqlBulkCopy(sqlhelper.GetConnection()))
                {

                    //每一批次中的行数
                    sqlBC.BatchSize = 1000;

                    //要写入的表
                    sqlBC.DestinationTableName = TableName;
                    // Copies every row of dt in batches of 1000. With no column mappings, columns
                    // match by position, which is the same order the CREATE used.
                    sqlBC.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return TableName;

        }

        /// <summary>
        /// Returns the longest run of digits after '.' in any row's text for the column: "3.14",
        /// "2.5" and "7" give 2. Blank cells, cells without a dot, and cells splitting into more
        /// than two parts are ignored. An empty table gives 0.
        /// </summary>
        public static int GetDecimalPalces(System.Data.DataTable dt, string ColName)
        {
            int DataLen = 0;
            foreach (System.Data.DataRow dataRow in dt.Rows)
            {
                if (dataRow[ColName].ToString().Trim().Length > 0 && dataRow[ColName].ToString().Contains("."))
                {
                    string[] decimalParts = dataRow[ColName].ToString().Trim().Split('.');

                    if (decimalParts.Length == 2)
                    {
                        if (DataLen < decimalParts[1].Length)
                        {
                            DataLen = decimalParts[1].Length;
                        }
                    }
                }
            }
            return DataLen;
        }


        /// <summary>
        /// Builds an empty DataTable named after T with one column per property, typed as the
        /// property type. Nullable&lt;X&gt; is unwrapped to X because DataColumn does not accept
        /// Nullable types; missing values are then held as DBNull instead.
        /// </summary>
        public DataTable CreateTable<T>()
        {
            Type modelType = typeof(T);
            //我们需要建立一个table名称为T的名称
            DataTable dt = new DataTable(modelType.Name);
            #region 准备要创建的table的各个column，它们的名称应当和model里面的property的名称一样
            //通过反射，获得property的名称
            System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(modelType);
            foreach (System.ComponentModel.PropertyDescriptor property in properties)
            {
                //在此，把复杂的nullable type判定去掉
                //把type还原到最简单的状态
                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    dt.Columns.Add(property.Name, property.PropertyType.GetGenericArguments()[0]);
                }
                else
                {
                    dt.Columns.Add(property.Name, property.PropertyType);
                }
            }
            #endregion
            return dt;
        }

        /// <summary>
        /// Fills the table from CreateTable&lt;T&gt; with one row per list item, in list order.
        /// Column names and property descriptors come from the same TypeDescriptor lookup, so every
        /// property finds its column. An empty list gives a table with columns and no rows.
        /// </summary>
        public DataTable ConvertToDataTable<T>(List<T> list)
        {
            //根据Model创建数据表格的框架，各种column的名称应该和model里面相应的字段名一样
            DataTable result = CreateTable<T>();
            Type type = typeof(T);
            System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(type);
            foreach (T t in list)
            {
                //有多少个对象，就有多少行
                DataRow row = result.NewRow();
                //把每一个属性都填到row的field中
                foreach (System.ComponentModel.PropertyDescriptor property in properties)
                {
                    object value = property.GetValue(t);
                    if (value == null)
                    {
                        // DataRow stores a missing value as DBNull.Value, so null references and
                        // empty nullables are converted first.
                        value = DBNull.Value;
                    }
                    row[property.Name] = value;
                }//循环终止，已经是一个完整的model实例了
                //把每一行都加入dataTable里面
                result.Rows.Add(row);
            }
            return result;
        }


        /// <summary>
        /// Runs act inside one transaction on one open connection, passing it the helper and this
        /// BaseDAL. Inside act, hand that helper to the overloads that accept one; the overloads
        /// without it create a separate SQLHelper. Any exception triggers a rollback and is
        /// rethrown. The finally block restores auto-close and closes the connection whether or not
        /// act succeeded.
        /// </summary>
        public void TryTran(Action<SQLHelper, BaseDAL> act)
        {
            SQLHelper sqlhelper = new SQLHelper();
            try
            {
                sqlhelper.IsAutoClose = false;//先关闭自动关闭
                sqlhelper.Open();//手工打开链接
                sqlhelper.BeginTransaction();//开启事务
                act(sqlhelper, this);//执行事务方法
                sqlhelper.CommitTransaction();//提交事务
            }
            catch (Exception ex)
            {
                sqlhelper.RollbackTransaction();
                throw ex;
            }
            finally
            {
                sqlhelper.IsAutoClose = true;//还原
                sqlhelper.Close();//手工关闭链接
            }
        }
    }
}
