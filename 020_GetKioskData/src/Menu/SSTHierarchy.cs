using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.KioskData.Menu
{
    /// <summary>
    /// Объект иерархии блюд
    /// РЕЗУЛЬТАТ: публикуемый результат 
    /// </summary>
    public class SSTHierarchy
    {
        /// <summary>
        /// Элементы иерархии
        /// </summary>
        public List<HierarchyMenuItem> Items { get; set; }
        
        /// <summary>
        /// Дата изменения
        /// </summary>
        public DateTime? LastRevision { get; set; }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public SSTHierarchy()
        {
            // Items starts as an empty list, so a newly built hierarchy can be filled without a
            // null check.
            Items = new List<HierarchyMenuItem>();
        }

        /// <summary>
        /// Равны ли объекты
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Null, another type, or any exception while comparing gives false.
            try
            {
                if (obj == null) return false;
                var res = obj as SSTHierarchy;
                if (res == null)
                    return false;

                // Items are compared by their serialized content, so lists holding the same items
                // in the same order are equal. LastRevision takes no part.
                var itemsEquals = JsonConvert.SerializeObject(Items) == JsonConvert.SerializeObject(res.Items);

           
                return itemsEquals;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
    
    /// <summary>
    /// Объект иерархии блюд
    /// </summary>
    public class HierarchyMenuItem
    {
        /// <summary>
        /// Id объекта
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// Наименование или название объекта
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Порядок отображения объекта
        /// </summary>
        public int Order { get; set; }
        
        /// <summary>
        /// Код объекта
        /// </summary>
        public string Code { get; set; }
        
        /// <summary>
        /// Признак товара или нет
        /// </summary>
        public bool IsProduct { get; set; } = true;
        
        /// <summary>
        /// Название на другом языке
        /// </summary>
        public string SecondName { get; set; } = "";
        
        /// <summary>
        /// Id родителя 
        /// </summary>
        public Guid? PID { get; set; }
    }
}
