/*
 * Holds one shared instance, created on first access under a lock, whose method binds a
 * product-coding list to a grid.
 */
using EvnoLin.Web.Platform.Entity;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace FactoryClient
{
    public sealed class SetDataSource
    {
        /// <summary>
        /// Locking around the null check stops two threads from each creating an instance on first
        /// access.
        /// </summary>
        private static readonly object padlock = new object();
        /// <summary>
        /// The private constructor means Instance is the only way to obtain an object.
        /// </summary>
        private SetDataSource(){}
        private static SetDataSource uniInstance = null;

        /// <summary>
        /// 属性
        /// </summary>
        public static SetDataSource Instance
        {
            get
            {
                lock (padlock)
                {
                    if (uniInstance == null)
                    {
                        uniInstance = new SetDataSource();
                    }
                    return uniInstance;
                }
            }
        }

        /// <summary>
        /// 绑定
        /// </summary>
        /// <param name="view"></param>
        /// <param name="prdList"></param>
        public void Bangding(DataGridView view, List<ProductCoding> prdList)
        {
            // Switching to a different empty source first makes the grid rebind even when prdList
            // is the list already bound.
            view.DataSource = new BindingList<ProductCoding>();
            view.DataSource = prdList;
        }
    }
}
