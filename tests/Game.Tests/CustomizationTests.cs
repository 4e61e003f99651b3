/*
 * Checks customization and presentation pieces in small built scenes. The areas covered are the
 * customization set's lookups and range handling, the preview camera's framing, the touch pad's
 * drag delta, and the jaw bone hold. The remaining tests cover lip sync routed through SALSA and
 * MasterAudio, and the per-sector terrain material. Each scene test sets private fields through
 * Host.Set inside Host.Load and steps once so the components start, then drives them and asserts
 * the results.
 */
using Beldavik.Customization;
using Beldavik.UI;
using CrazyMinnow.SALSA;
using CrazyMinnow.SALSA.UMA;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class CustomizationTests : SceneTest
{
    [Fact]
    public void CustomizationSetGivesTintedCopiesOfItsChoicesAndNothingOutOfRange()
    {
        var shortHair = new AvatarHair
        {
            hairSlot = ScriptableObject.CreateInstance<AvatarSlot>(), hairOverlay = new AvatarOverlay(),
            stubbleSlot = ScriptableObject.CreateInstance<AvatarSlot>(), stubbleOverlay = new AvatarOverlay(),
        };
        var set = new CharacterCustomizationSet
        {
            bodyTypes = new[] { new AvatarOverlay() }, faceTypes = new AvatarOverlay[0], faceMarkings = new AvatarOverlay[0],
            eyebrows = new AvatarOverlay[0], hairTypes = new[] { shortHair }, beardTypes = new[] { shortHair },
            bodyTones = new[] { Color.clear }, hairColors = new[] { Color.yellow }, beardColors = new[] { Color.black },
        };
        AvatarSlot slot;
        AvatarOverlay overlay;
        // The stubble comes from the hair type with the hair colour applied: a colour overlay
        // tinted yellow.
        set.GetHairStubble(0, 0, out slot, out overlay);
        Assert.Same(shortHair.stubbleSlot, slot);
        Assert.Equal(AvatarOverlay.OverlayType.Color, overlay.overlayType);
        Assert.Equal(Color.yellow, overlay.color);
        // Beards use the beard type's hair slot, tinted with the beard colour.
        set.GetBeard(0, 0, out slot, out overlay);
        Assert.Same(shortHair.hairSlot, slot);
        Assert.Equal(Color.black, overlay.color);
        // The source overlay keeps its texture type and white colour, so the getters return tinted
        // copies.
        Assert.Equal(AvatarOverlay.OverlayType.Texture, shortHair.hairOverlay.overlayType);
        Assert.Equal(Color.white, shortHair.hairOverlay.color);

        // An out-of-range tone index falls back to white, and an out-of-range type gives null.
        Assert.Equal(Color.white, set.GetBodyType(0, 5).color);
        Assert.Null(set.GetBodyType(1, 0));
        // Out-of-range hair sets both outputs to null, and GetHairColor returns the fallback it is
        // given.
        set.GetHair(1, 0, out slot, out overlay);
        Assert.True(slot == null && overlay == null);
        Assert.Equal(Color.clear, set.GetHairColor(3, Color.clear));
    }

    [Fact]
    public void PreviewFramesTheGenderTouchPadDragsAndTheJawIsHeld()
    {
        CharacterPreviewCamera camera = null;
        CharacterPreviewTouchPad pad = null;
        UMAJawOverrideFix jaw = null;
        Host.Load(() =>
        {
            camera = new GameObject("PreviewCamera").AddComponent<CharacterPreviewCamera>();
            Host.Set(camera, "m_malePreview", Preview(0f));
            Host.Set(camera, "m_femalePreview", Preview(10f));
            pad = new GameObject("TouchPad", typeof(RectTransform)).AddComponent<CharacterPreviewTouchPad>();
            Host.Set(pad, "m_axesToUse", CharacterPreviewTouchPad.AxisOption.OnlyHorizontal);
            Host.Set(pad, "m_sensitivity", new Vector2(2f, 2f));
            jaw = new GameObject("Avatar").AddComponent<UMAJawOverrideFix>();
            jaw.jawBone = new GameObject("Jaw").transform;
            jaw.jawBone.SetParent(jaw.transform);
            jaw.localPosition = new Vector3(0f, 1.6f, 0.1f);
            jaw.eulerAngles = new Vector3(10f, 0f, 0f);
        });
        Host.Step();

        // Not far, blended 0.5 between the female close point (10,1,2) and very close point
        // (10,2,1), giving (10,1.5,1.5).
        camera.SetPreview(PlayerGender.Female, false, 0.5f);
        Near(new Vector3(10f, 1.5f, 1.5f), camera.transform.position);
        // With the flag set, the camera sits at the male far point (0,1,5).
        camera.SetPreview(PlayerGender.Male, true, 0.5f);
        Near(new Vector3(0f, 1f, 5f), camera.transform.position);

        Host.PointerDown(pad.gameObject, Vector2.zero);
        Host.Drag(pad.gameObject, Vector2.zero, new Vector2(10f, 5f));
        // Only the horizontal axis counts, doubled by sensitivity 2, so a 10 px move gives (20,
        // 0).
        Assert.Equal(new Vector2(20f, 0f), pad.Delta);
        Host.Drag(pad.gameObject, new Vector2(10f, 5f), new Vector2(80f, 5f));
        Host.Drag(pad.gameObject, new Vector2(80f, 5f), Vector2.zero);
        // Delta runs from the pointer-down point, so dragging back to it gives zero.
        Assert.Equal(Vector2.zero, pad.Delta);

        jaw.jawBone.localPosition = Vector3.zero;
        jaw.jawBone.localRotation = Quaternion.Euler(0f, 30f, 0f);
        // After one step the bone is back at the held local position and the 10 degree pitch.
        Host.Step();
        Near(jaw.localPosition, jaw.jawBone.localPosition);
        Assert.True(Quaternion.Angle(Quaternion.Euler(10f, 0f, 0f), jaw.jawBone.localRotation) < 0.01f);
    }

    // Far at 5 m, close at 2 m and very close at 1 m from the avatar standing at x.
    static CharacterPreviewCamera.PreviewSet Preview(float x)
    {
        return new CharacterPreviewCamera.PreviewSet
        {
            far = Point(new Vector3(x, 1f, 5f)), close = Point(new Vector3(x, 1f, 2f)), veryClose = Point(new Vector3(x, 2f, 1f)),
        };
    }

    static Transform Point(Vector3 position)
    {
        var t = new GameObject("Point").transform;
        t.position = position;
        return t;
    }

    [Fact]
    public void LipSyncPlaysTheTauntThroughSalsaWithTheVariationsClipVolumeAndPitchAndSilencesIt()
    {
        SoundGroupVariation variation = null;
        Salsa3D salsa = null;
        GameObject bandit = null;
        Host.Load(() =>
        {
            var ma = new GameObject("MasterAudio").AddComponent<MasterAudio>();
            var group = new GameObject("Taunt");
            group.transform.SetParent(ma.transform);
            group.AddComponent<MasterAudioGroup>();
            var voice = new GameObject("Taunt1");
            voice.transform.SetParent(group.transform);
            var source = voice.AddComponent<AudioSource>();
            source.clip = Host.NewAudioClip("taunt", 0.3f);
            source.volume = 0.8f;
            source.pitch = 1.2f;
            variation = voice.AddComponent<SoundGroupVariation>();
            bandit = new GameObject("Bandit");
            salsa = bandit.AddComponent<Salsa3D>();
            salsa.audioSrc = bandit.AddComponent<AudioSource>();
            bandit.AddComponent<CM_UmaSync>().salsa3D = salsa;
            Host.Set(bandit.AddComponent<AIAudioController>(), "m_salsaLipSyncBridge", bandit.AddComponent<SalsaLipSyncBridge>());
            Host.Set(bandit.GetComponent<AIAudioController>(), "m_tauntGroup", "Taunt");
        });
        Host.Step();

        // The taunt plays through the SALSA source with the variation's clip, volume and pitch.
        bandit.SendMessage("OnTauntOpponent");
        Assert.Equal("taunt", salsa.audioSrc.clip.name);
        Assert.True(salsa.audioSrc.isPlaying);
        Assert.Equal(0.8f, salsa.audioSrc.volume);
        Assert.Equal(1.2f, salsa.audioSrc.pitch);
        Host.Run(1f);
        // The variation's own source is silenced, so only the SALSA source is heard.
        Assert.Equal(0f, variation.VarAudio.volume);

        bandit.GetComponent<CM_UmaSync>().salsa3D = null;
        // Without a SALSA component on the sync, the variation plays at its own 0.8 volume.
        bandit.SendMessage("OnTauntOpponent");
        Assert.Equal(0.8f, variation.VarAudio.volume);
    }

    [Fact]
    public void TerrainSectorGetsItsOwnMaterialWithItsSectorVectorAndGivesItUpWhenDestroyed()
    {
        Terrain terrain = null;
        TerrainSectorMaterialEnforcer enforcer = null;
        Material template = Host.NewMaterial("TerrainParallax");
        Host.Load(() =>
        {
            terrain = new GameObject("Terrain_1_0").AddComponent<Terrain>();
            enforcer = terrain.gameObject.AddComponent<TerrainSectorMaterialEnforcer>();
            Host.Set(enforcer, "m_terrain", terrain);
            Host.Set(enforcer, "m_materialTemplate", template);
            Host.Set(enforcer, "m_sectorCount", new Vector2(4f, 4f));
            Host.Set(enforcer, "m_sectorPosition", new Vector2(1f, 0f));
        });
        Host.Step();

        Assert.Equal(Terrain.MaterialType.Custom, terrain.materialType);
        Assert.NotSame(template, terrain.materialTemplate);
        // Sector (1,0) of a 4 x 4 grid gives _Sector = (1, 0, 4, 4) on a copy, while the template
        // stays at zero.
        Assert.Equal(new Vector4(1f, 0f, 4f, 4f), terrain.materialTemplate.GetVector("_Sector"));
        Assert.Equal(new Vector4(0f, 0f, 0f, 0f), template.GetVector("_Sector"));
        Object.Destroy(enforcer);
        Host.Step();
        // Destroying the enforcer takes its material off the terrain.
        Assert.Null(terrain.materialTemplate);
    }
}
