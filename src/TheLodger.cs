using System;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;
