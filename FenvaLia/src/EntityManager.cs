/*
 * Keeps game objects in one dictionary keyed by a long entity id, with lookup, add, remove and
 * snapshot methods.
 */
namespace FenvaLia
{
	using System.Collections.Generic;
	
	// 实体管理器
	// 所有游戏中实体，都加到这个管理器，由此实体控制
	public class EntityManager
	{
		Dictionary<long,object> entities = new Dictionary<long,object>();		// 所有实体
		
		#region 查找方法
		// 查找
		public object GetEntity(long entityId)
		{
			if(entities.ContainsKey(entityId))
				return entities[entityId];
			return null;
		}
		#endregion
		
		#region 实体操作
		/// <summary>
		/// 加入实体对象
		/// </summary>
		/// <returns>返回该对象</returns>
		public object AddEntity(long entityId, object go)
		{
			// Uses indexer assignment, so adding an existing id replaces the old object instead of
			// throwing.
			entities[entityId] = go;
			return go;
		}

		// 移除实体
		public object RemoveEntity(long entityId)
		{
			object go = null;
			if( entities.ContainsKey(entityId) )
			{
				go = entities[entityId];
				entities.Remove(entityId);
			}
			// Null when the id was absent.
			return go;
		}
		#endregion

		#region 批量管理
		// 返回所有对象
		public List<object> GetAllEntity()
		{
			// Returns a copy of the values, so callers may add or remove entities while iterating
			// it.
			return new List<object>(this.entities.Values);
		}
		
		public void ClearAll()//clear all
		{
			entities.Clear();
		}
		#endregion
	}
}
