using System.Collections.Generic;

namespace CoreFoundation.Variables
{
	/// <summary>
	/// 数据库接口
	/// </summary>
	public interface INamedDatabase
	{
		//! 数据库名
		string DatabaseName { get; }
	
		//! 获取变量名
		string GetVariableName(int id);
		
		//! 设置变量名
		void SetVariableName(int id, string name);
		
		//! 根据变量ID获取变量
		NamedVariable GetVariable(int id);
		
		//! 根据变量名获取变量
		NamedVariable GetVariable(string name);
		
		//! 添加新的变量
		NamedVariable AddVariable(NamedVariableType type, string name);
		
		//! 移除指定变量
		bool RemoveVariable(int id);
		
		//! 获取所有变量
		void GetVariableList(List<NamedVariable> variableList);
		
		//! 获取所有指定类型的变量
		void GetVariableList(NamedVariableType type, List<NamedVariable> variableList); 
	}
}
