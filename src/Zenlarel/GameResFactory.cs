/*
 * Exposes resource loading to Lua scripts. Each method forwards to ResourceManager,
 * AssetBundleManager, ResourceLoader or FileHelper, and wraps the C# completion callback in a
 * lambda that calls the LuaFunction with the result. Methods that use mResManager first pass
 * CheckValid, so a missing manager becomes a logged warning and an early return rather than an
 * exception. The asset-bundle, texture-unload and audio methods skip that check because they never
 * touch mResManager.
 */
using System;
using UnityEngine;
using LuaInterface;
using Zenlarel.Modules;

namespace Zenlarel
{
	public class GameResFactory
	{
        private static GameResFactory instance = null;
		internal ResourceManager mResManager;

		public static GameResFactory Instance
		{
			get
			{
				// The instance is created on first access, and the ResourceManager is looked up
				// only then. If that lookup yields null, mResManager stays null for every later
				// call, because the same instance is reused.
				if (instance == null)
				{
					instance = new GameResFactory();
					instance.mResManager = AppFacade.Instance.GetModule<Zenlarel.Modules.ResourceManager>();
				}
				return instance;
			}
		}

		public UnityEngine.Object LoadAsset(string assetName)
		{
			if (!CheckValid())
				return null;

			return mResManager.LoadAsset(assetName);
		}

		public void LoadAssetAsync(string assetName, string bundleName, LuaFunction luaCallback)
		{
			if (!CheckValid())
				return;

			// This overload always loads as UnityEngine.Object. The Type overload below lets Lua
			// ask for a narrower type, and the single-callback overload passes only the object to
			// Lua.
			mResManager.LoadAssetAsync(assetName, bundleName, typeof(UnityEngine.Object), (obj, error) => luaCallback.Call(obj, error));
		}

        public void LoadAssetAsync(string assetName, string bundleName, Type type, LuaFunction luaCallback)
        {
            if (!CheckValid())
                return;

            mResManager.LoadAssetAsync(assetName, bundleName, type, (obj, error) => luaCallback.Call(obj, error));
        }

        public void LoadAssetAsync(string assetName, LuaFunction luaCallback)
		{
			if (!CheckValid())
				return;

			mResManager.LoadAssetAsync(assetName, obj => luaCallback.Call(obj));
		}

		public void LoadLevelAsync(string levelName, string assetBundleName, bool isAdditive, LuaFunction luaCallback = null)
		{
			if (!CheckValid())
			{
				return;
			}

			// The Lua callback is optional for level loads, so completion is reported only when
			// one was passed. The error value reaches Lua unchanged.
			mResManager.LoadLevelAsync(levelName, assetBundleName, isAdditive, (error) =>
			{
				if (luaCallback != null)
				{
					luaCallback.Call(error);
				}
			});
		}

		public void LoadLevelAsync(string levelName, bool isAdditive, LuaFunction luaCallback = null)
		{
			if (!CheckValid())
			{
				return;
			}

			mResManager.LoadLevelAsync(levelName, isAdditive, (error) =>
			{
				if (luaCallback != null)
				{
					luaCallback.Call(error);
				}
			});
		}

		public void UnloadUnusedAssets(LuaFunction luaCallback = null)
		{
			if (!CheckValid())
				return;
			mResManager.UnloadUnusedAssetsAsync(() =>
			{
				if (luaCallback != null)
				{
					luaCallback.Call();
				}
			});
		}

		/// <summary>
		/// 进行垃圾回收
		/// </summary>
		public void GarbageCollect()
		{
			GC.Collect();
		}

		public void LoadAssetBundleAsync(string bundleName, LuaFunction luaCallback)
		{
			AssetBundleManager.Instance.LoadAssetBundleAsync(bundleName, (ab, error) =>
			{
				luaCallback.Call(ab, error);
			});
		}

		public void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
		{
			AssetBundleManager.Instance.UnloadAssetBundle(assetBundleName, unloadAllLoadedObjects);
		}

		public void UnloadAllAssetBundles()
		{
			AssetBundleManager.Instance.UnloadAll();
		}

		public void PrintLoadedAssetBundles()
		{
			Debug.Log(AssetBundleManager.Instance.PrintLoadedAssetBundles());
		}

		public void LoadTextureAsync(string path, LuaFunction luaCallback)
		{
			if (!CheckValid())
				return;
			mResManager.LoadTextureAsync(path, (texture) =>
			{
				luaCallback.Call(texture);
			});
		}

		public bool UnloadTexture(string path)
		{
			return ResourceLoader.Instance.UnloadTexture(path);
		}

		public void LoadAudioClip(string filePath, LuaFunction luaFunc)
		{
			FileHelper.Instance.LoadAudioClip(filePath, (audioClip) =>
			{
				luaFunc.Call(audioClip);
			});
		}

		/// <summary>
		/// Shared guard for every method that uses mResManager. It warns and returns false when the
		/// manager is null.
		/// </summary>
		bool CheckValid()
		{
			if (mResManager == null)
			{
				Debug.LogWarning("[GameResFactory] CheckValid : referenced resource manager is nil!");
				return false;
			}
			return true;
		}
	}
}
