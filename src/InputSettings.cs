/*
 * Saves and restores the player's Rewired controller remappings. Write fetches save data from the
 * game input and writes custom, joystick, keyboard and mouse maps in that order, each as a counted
 * list of action-element bindings, rebuilding savedMaps from what it wrote. Read consumes the same
 * four lists in the same order and appends each to savedMaps. A separate block of hardware type
 * GUID strings is handled by WriteVersionOne and ReadVersionOne, which must run after Write and
 * Read because they rely on savedMaps and the stored version. GetSavedControllerMap then answers
 * lookups from savedMaps.
 */
using System.IO;
using Rewired;
using UnityEngine;
using System.Collections.Generic;

namespace Reptile
{
	public class InputSettings : ISaveable
	{
		public void Write(BinaryWriter writer)
		{
			writer.Write(INPUT_SETTINGS_SAVE_VERSION);

			PlayerSaveData inputSaveData = Core.Instance.GameInput.GetInputSaveData(true, 0);
			// Clearing first makes savedMaps mirror exactly the maps written in this call instead
			// of accumulating entries across saves.
			this.savedMaps.Clear();
			
			this.WriteMap(writer, inputSaveData.customControllerMapCount, inputSaveData.customControllerMapSaveData);
			this.WriteMap(writer, inputSaveData.joystickMapCount, inputSaveData.joystickMapSaveData);
			this.WriteMap(writer, inputSaveData.keyboardMapCount, inputSaveData.keyboardMapSaveData);
			this.WriteMap(writer, inputSaveData.mouseMapCount, inputSaveData.mouseMapSaveData);
		}

		public void Read(BinaryReader reader)
		{
			// The version is kept in a field because ReadVersionOne, called later by the owner,
			// decides from it whether a GUID block exists.
			this.saveFileVersion = reader.ReadInt32();
			if (this.saveFileVersion >= 0)
			{
				// The controller type isn't stored in the stream; it comes from position, so this
				// order must match the WriteMap calls in Write.
				this.ReadMap(reader, ControllerType.Custom);
				this.ReadMap(reader, ControllerType.Joystick);
				this.ReadMap(reader, ControllerType.Keyboard);
				this.ReadMap(reader, ControllerType.Mouse);
			}
		}

		public void WriteVersionOne(BinaryWriter writer)
		{
			PlayerSaveData inputSaveData = Core.Instance.GameInput.GetInputSaveData(true, 0);
			// Only joystick maps get GUIDs written in this block.
			this.WriteMapExtension(writer, inputSaveData.joystickMapCount, inputSaveData.joystickMapSaveData);
		}

		public void ReadVersionOne(BinaryReader reader)
		{
			// For streams older than version 1 nothing is read, so loaded maps keep the empty GUID
			// that ReadMap gave them.
			if (this.saveFileVersion >= 1)
			{
				this.ReadMapExtension(reader);
			}
		}

		public GameInput.ControllerSaveMap GetSavedControllerMap(ControllerType controllerType, int controllerId, int playerId, int mapCategoryId)
		{
			// Linear scan in which the first entry matching all four keys wins.
			foreach (GameInput.ControllerSaveMap controllerSaveMap in this.savedMaps)
			{
				if (controllerSaveMap.controllerType == controllerType && controllerSaveMap.controllerId == controllerId && controllerSaveMap.playerId == playerId && controllerSaveMap.mapCategoryId == mapCategoryId)
				{
					return controllerSaveMap;
				}
			}
			// Callers get the INVALID_CONTROLLERMAP sentinel rather than null when nothing
			// matches.
			return GameInput.ControllerSaveMap.INVALID_CONTROLLERMAP;
		}

		private void WriteMap(BinaryWriter writer, int count, ControllerMapSaveData[] mapSaveData)
		{
			// ReadMap loops exactly this many times, so this header must equal the number of
			// records the loop below writes.
			writer.Write(count);
			for (int i = 0; i < mapSaveData.Length; i++)
			{
				// Each record holds the controller id, category id and player id, then the binding
				// list; the hardware GUID isn't part of it.
				writer.Write(mapSaveData[i].controller.id);
				writer.Write(mapSaveData[i].categoryId);
				writer.Write(mapSaveData[i].map.playerId);
				List<GameInput.ControllerActionElementSaveMap> actionElementMaps = 
					RewiredStructUtility.CreateControllerActionElementSaveMapList(mapSaveData[i].map.AllMaps);
				this.WriteActionElementMaps(writer, actionElementMaps);
				// The in-memory copy also keeps the controller type and hardware GUID, which this
				// record doesn't store on disk.
				GameInput.ControllerSaveMap saveMap = new GameInput.ControllerSaveMap(
					mapSaveData[i].controllerType, 
					mapSaveData[i].controller.id, 
					mapSaveData[i].map.playerId, 
					actionElementMaps, 
					mapSaveData[i].categoryId, 
					mapSaveData[i].controller.hardwareTypeGuid.ToString()
				);

				this.savedMaps.Add(saveMap);
			}
		}

		private void WriteActionElementMaps(BinaryWriter writer, List<GameInput.ControllerActionElementSaveMap> controllerActionElementSaveMaps)
		{
			writer.Write(controllerActionElementSaveMaps.Count);
			foreach (GameInput.ControllerActionElementSaveMap actionElementSaveMap in controllerActionElementSaveMaps)
			{
				this.WriteActionElementMap(writer, actionElementSaveMap);
			}
		}

		private void WriteActionElementMap(BinaryWriter writer, GameInput.ControllerActionElementSaveMap actionElementSaveMap)
		{
			writer.Write(actionElementSaveMap.actionId);
			// Enum fields are stored as ints, so the numeric values of these enums are part of the
			// save format.
			writer.Write((int)actionElementSaveMap.keyCode);
			writer.Write(actionElementSaveMap.elementIdentifierId);
			writer.Write((int)actionElementSaveMap.elementType);
			writer.Write((int)actionElementSaveMap.axisContribution);
		}

		private void WriteMapExtension(BinaryWriter writer, int count, ControllerMapSaveData[] mapSaveData)
		{
			writer.Write(count);
			// One GUID string per map follows the count.
			for (int i = 0; i < count; i++)
			{
				writer.Write(mapSaveData[i].controller.hardwareTypeGuid.ToString());
			}
		}

		private void ReadMap(BinaryReader reader, ControllerType controllerType)
		{
			int mapCount = reader.ReadInt32();
			for (int i = 0; i < mapCount; i++)
			{
				int controllerId = reader.ReadInt32();
				int categoryId = reader.ReadInt32();
				int playerId = reader.ReadInt32();
				List<GameInput.ControllerActionElementSaveMap> maps = this.ReadControllerActionElementMaps(reader);
				// The GUID starts empty here and is filled in only by ReadMapExtension.
				GameInput.ControllerSaveMap saveMap = new GameInput.ControllerSaveMap(controllerType, controllerId, playerId, maps, categoryId, string.Empty);
				this.savedMaps.Add(saveMap);
			}
		}

		private List<GameInput.ControllerActionElementSaveMap> ReadControllerActionElementMaps(BinaryReader reader)
		{
			List<GameInput.ControllerActionElementSaveMap> elementMaps = new List<GameInput.ControllerActionElementSaveMap>();
			int elementCount = reader.ReadInt32();
			for (int i = 0; i < elementCount; i++)
			{
				GameInput.ControllerActionElementSaveMap controllerActionElementSaveMap = this.ReadActionElementSaveMap(reader);
				elementMaps.Add(controllerActionElementSaveMap);
			}
			return elementMaps;
		}

		private GameInput.ControllerActionElementSaveMap ReadActionElementSaveMap(BinaryReader reader)
		{
			int actionId = reader.ReadInt32();
			int keyCode = reader.ReadInt32();
			int elementIdentifierId = reader.ReadInt32();
			int elementType = reader.ReadInt32();
			int axisContribution = reader.ReadInt32();
			// Reverses WriteActionElementMap field for field, so the five ints must stay in this
			// order on both sides.
			return new GameInput.ControllerActionElementSaveMap(actionId, (KeyCode)keyCode, elementIdentifierId, 
				(ControllerElementType)elementType, (Pole)axisContribution);
		}

		private void ReadMapExtension(BinaryReader reader)
		{
			int guidCount = reader.ReadInt32();
			for (int i = 0; i < guidCount; i++)
			{
				string hardwareTypeGuid = reader.ReadString();
				// GUIDs are matched to entries purely by position in savedMaps, counting from the
				// first loaded map; the modified entry is put back at the same index so the list
				// order is unchanged.
				GameInput.ControllerSaveMap saveMap = this.savedMaps[i];
				saveMap.hardwareTypeGuid = hardwareTypeGuid;
				this.savedMaps.RemoveAt(i);
				this.savedMaps.Insert(i, saveMap);
			}
		}

		public List<GameInput.ControllerSaveMap> savedMaps = new List<GameInput.ControllerSaveMap>();

		private int INPUT_SETTINGS_SAVE_VERSION = 1;

		private int saveFileVersion = -1;
	}
}
