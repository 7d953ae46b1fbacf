using LuaInterface;

/// <summary>
/// Registers every wrap with the Lua state, base classes before the classes that derive from them,
/// each in the module of its namespace.
/// </summary>
public static class LuaBinder
{
	public static void Bind(LuaState L)
	{
		L.BeginModule(null);
		DynamicDictionaryWrap.Register(L);
		DynamicListWrap.Register(L);
		LuaBehaviourWrap.Register(L);
		L.BeginModule("CameraTransitions");
		CameraTransitions_CameraTransitionEffectsWrap.Register(L);
		L.EndModule();
		L.BeginModule("Zenlarel");
		Zenlarel_PathUtilWrap.Register(L);
		Zenlarel_GameResFactoryWrap.Register(L);
		L.BeginModule("Modules");
		Zenlarel_Modules_AssetLoadOperationWrap.Register(L);
		L.EndModule();
		L.BeginModule("OldEnglish");
		Zenlarel_OldEnglish_AssetUpdateModuleOperationWrap.Register(L);
		L.EndModule();
		L.BeginModule("Speech");
		Zenlarel_Speech_TencentTextAlternativeWrap.Register(L);
		L.EndModule();
		L.EndModule();
		L.BeginModule("UnityEngine");
		L.BeginModule("Timeline");
		UnityEngine_Timeline_TimelineClipWrap.Register(L);
		L.EndModule();
		L.EndModule();
		L.BeginModule("Vectrosity");
		Vectrosity_LineTypeWrap.Register(L);
		Vectrosity_JoinsWrap.Register(L);
		Vectrosity_EndCapWrap.Register(L);
		L.EndModule();
		L.EndModule();
	}
}
